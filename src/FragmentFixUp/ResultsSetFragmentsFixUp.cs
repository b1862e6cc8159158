/*
 * Adjusts result set fragments. An EXECUTE result sets option is made to start at a WITH token
 * taken from the tokens before it, and each result set definition ends one token earlier.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class ResultsSetFragmentsFixUp :
        IFragmentFixUp<ResultSetsExecuteOption>,
        IFragmentFixUp<ResultSetDefinition>
    {
        public void FixUp(ResultSetsExecuteOption fragment)
        {
            TSqlParserToken waitToken = fragment.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.With);
            
            fragment.ShiftFragmentStartToToken(waitToken);
        }

        public void FixUp(ResultSetDefinition fragment)
        {
            // Only the end moves; the definition's start is kept.
            fragment
                .ShiftFragmentEndBackByOne();
        }
    }
}
