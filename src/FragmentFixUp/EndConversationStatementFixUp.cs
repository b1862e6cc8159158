/*
 * Moves the start of an END CONVERSATION statement to the END token, matched by token type.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class EndConversationStatementFixUp : IFragmentFixUp<EndConversationStatement>
    {
        public void FixUp(EndConversationStatement fragment)
        {
            FragmentHelpers.ShiftFragmentStartToToken(fragment, TSqlTokenType.End);
        }
    }
}
