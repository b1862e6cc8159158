/*
 * Starts a system time period definition at its PERIOD token and, when the next non-comment token
 * after it is a right parenthesis, stretches the end to include that parenthesis.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class SystemTimePeriodDefinitionFixUp : IFragmentFixUp<SystemTimePeriodDefinition>
    {
        public void FixUp(SystemTimePeriodDefinition fragment)
        {
            FragmentHelpers.ShiftFragmentStartToToken(fragment, "PERIOD");

            TSqlParserToken nextToken = fragment.GetNonWhitespaceTokensAfterFragment().FirstNonComment();
            if (nextToken.IsOfType(TSqlTokenType.RightParenthesis))
            {
                FragmentHelpers.ShiftFragmentEndToToken(fragment, nextToken);
            }
        }
    }
}
