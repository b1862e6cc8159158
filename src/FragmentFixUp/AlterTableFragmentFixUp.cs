/*
 * Extends where three kinds of ALTER TABLE statement end, so they cover trailing tokens. These are
 * the closing parenthesis after an added masking function, the SYSTEM_TIME keyword after a dropped
 * period, and the last token of an added system-time period. Each overload changes the fragment
 * only when its guards hold; otherwise the fragment stays as parsed.
 */
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers;

namespace Format.Engine.FragmentFixUp
{
    internal class AlterTableFragmentFixUp
        : IFragmentFixUp<AlterTableAlterColumnStatement>
        , IFragmentFixUp<AlterTableDropTableElementStatement>
        , IFragmentFixUp<AlterTableAddTableElementStatement>
    {
        /// <summary>
        /// Include the closing parenthesis after an added masking function.
        /// </summary>
        public void FixUp(AlterTableAlterColumnStatement fragment)
        {
            if (fragment.AlterTableAlterColumnOption == AlterTableAlterColumnOption.AddMaskingFunction)
            {
                var nextToken = fragment.MaskingFunction.GetNonWhitespaceTokensAfterFragment().FirstNonComment();
                if (nextToken.IsOfType(TSqlTokenType.RightParenthesis))
                {
                    fragment.ShiftFragmentEndToToken(nextToken);
                }
            }
        }

        /// <summary>
        /// Extend the fragment to SYSTEM_TIME when the last dropped element is a period.
        /// </summary>
        public void FixUp(AlterTableDropTableElementStatement fragment)
        {
            var lastToken = fragment.GetNonWhitespaceTokensReversed()
                .FirstNonComment();
            // A statement that already ends with a semicolon is left alone.
            if (lastToken.IsOfType(TSqlTokenType.Semicolon))
            {
                return;
            }

            // Only the last of the dropped elements decides whether the end moves to SYSTEM_TIME.
            var lastElem = fragment.AlterTableDropTableElements.Last();
            if (lastElem.TableElementType == TableElementType.Period)
            {
                fragment.ShiftFragmentEndToToken("SYSTEM_TIME");
            }
        }

        /// <summary>
        /// Fixes up the system time period sub-fragment.
        /// </summary>
        public void FixUp(AlterTableAddTableElementStatement fragment)
        {
            var systemTimePeriodDefinition = fragment.Definition?.SystemTimePeriod;

            if (systemTimePeriodDefinition == null)
                return;

            var systemTimePeriodDefinitionFixUp = new SystemTimePeriodDefinitionFixUp();
            // The period is fixed up first, because the comparison below reads its adjusted
            // LastTokenIndex.
            systemTimePeriodDefinitionFixUp.FixUp(systemTimePeriodDefinition);

            // For example, if the statement ends at token 20 and the period at token 23, the end
            // moves to token 23. A statement already ending at or after token 23 is unchanged.
            if (fragment.LastTokenIndex < systemTimePeriodDefinition.LastTokenIndex)
            {
                var lastToken = fragment.ScriptTokenStream[systemTimePeriodDefinition.LastTokenIndex];
                fragment.ShiftFragmentEndToToken(lastToken);
            }
        }
    }
}
