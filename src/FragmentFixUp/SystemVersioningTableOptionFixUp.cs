/*
 * Gives a retention period with no token position (FirstTokenIndex of -1) a position. It pins both
 * ends to the first time-unit or INFINITE identifier found in or after the option, then extends
 * the option's end to a right parenthesis.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;

namespace Format.Engine.FragmentFixUp
{
    class SystemVersioningTableOptionFixUp : IFragmentFixUp<SystemVersioningTableOption>
    {
        public void FixUp(SystemVersioningTableOption fragment)
        {
            RetentionPeriodDefinition retentionPeriod = fragment.RetentionPeriod;

            if (retentionPeriod != null && retentionPeriod.FirstTokenIndex == -1)
            {
                // The parent's stream is shared so that the indexes set next refer to the same
                // tokens.
                retentionPeriod.ScriptTokenStream = fragment.ScriptTokenStream;

                var token = fragment.GetNonWhitespaceTokens()
                    .Concat(fragment.GetNonWhitespaceTokensAfterFragment())
                    .FirstIdentifierToken("DAY", "DAYS", "WEEK", "WEEKS", "MONTH", "MONTHS", "YEAR", "YEARS", "INFINITE");
                // The end is set before the start, leaving a single-token span on the unit
                // keyword.
                FragmentHelpers.ShiftFragmentEndToToken(retentionPeriod, token);
                FragmentHelpers.ShiftFragmentStartToToken(retentionPeriod, token);
                FragmentHelpers.ShiftFragmentEndToToken(fragment, TSqlTokenType.RightParenthesis);
            }
        }
    }
}
