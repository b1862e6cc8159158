/*
 * Sets where ALTER EVENT SESSION statements that change state to START or STOP end, so that they
 * end at that keyword; other statement types are left as parsed.
 */
using System.Linq;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class AlterEventSessionFixUp : IFragmentFixUp<AlterEventSessionStatement>
    {
        public void FixUp(AlterEventSessionStatement fragment)
        {
            if (fragment.StatementType == AlterEventSessionStatementType.AlterStateIsStart || fragment.StatementType == AlterEventSessionStatementType.AlterStateIsStop)
            {
                // If a semicolon directly follows START or STOP, the end moves back one token.
                // Otherwise the end moves to the START or STOP token itself.
                if (IsStatementTerminatedAndValid(fragment))
                {
                    FragmentHelpers.ShiftFragmentEndBackByOne(fragment);
                }
                else
                {
                    FragmentHelpers.ShiftFragmentEndToToken(fragment, "START", "STOP");
                }
            }
        }

        private static bool IsStatementTerminatedAndValid(AlterEventSessionStatement fragment)
        {
            // Only the last two non-whitespace tokens are checked: the last must be a semicolon
            // and the one before it START or STOP.
            var tokens = fragment.GetNonWhitespaceTokens().ToList();
            var finalTokenIndex = tokens.Count - 1;
            return tokens[finalTokenIndex].TokenType == TSqlTokenType.Semicolon 
                && tokens[finalTokenIndex - 1].IsOfType("START", "STOP");
        }
    }
}
