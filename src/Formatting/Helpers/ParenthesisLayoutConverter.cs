/*
 * Converts between the single ParenthesisLayout value and the five separate parenthesis options,
 * in both directions. GetParenthesesLayoutFromIndividualOptions folds the options into one layout.
 * Each getter then reads one option back from a layout. ToExpandedLayout and ToCompactLayout swap
 * a layout between its compact and expanded form and keep its alignment family. A round trip
 * through these methods does not always give back the original options, because several inputs
 * collapse to the same layout.
 */
using Format.Engine.Formatting.Options;

namespace Format.Engine.Formatting.Helpers
{
    public static class ParenthesisLayoutConverter
    {
        public static ParenthesisLayout GetParenthesesLayoutFromIndividualOptions(BreakType openingParenthesisBreakType, ClauseAlignment openingParenthesisAlignment,
            bool placeClosingParenthesisOnNewLine, ClosingParenthesisAlignment closingParenthesisAlignment, BreakType parenthesisedExpressionBreakType)
        {
            // Expanded only when the contents chop and the closing parenthesis takes its own line.
            // ChopAlways contents with the closing parenthesis kept inline give false, so the
            // layout is compact.
            var expand = (parenthesisedExpressionBreakType == BreakType.ChopAlways || parenthesisedExpressionBreakType == BreakType.ChopIfLongOrMultipleItems) && placeClosingParenthesisOnNewLine;

            // Only a ChopAlways opening break leads to layouts that carry an alignment. Every
            // other break type goes to the Simple/Split family, and there the opening alignment is
            // ignored.
            if (openingParenthesisBreakType == BreakType.ChopAlways)
            {
                if (expand)
                {
                    switch (openingParenthesisAlignment)
                    {
                        case ClauseAlignment.ToStatement: return ParenthesisLayout.ExpandedToStatement;
                        case ClauseAlignment.RightAlignedToStatement: return ParenthesisLayout.ExpandedRightAligned;
                        case ClauseAlignment.Tabbed: return ParenthesisLayout.ExpandedIndented;
                        // Alignment values not listed here fall back to the ToStatement variant.
                        default: return ParenthesisLayout.ExpandedToStatement;
                    }
                }
                else
                {
                    switch (openingParenthesisAlignment)
                    {
                        case ClauseAlignment.ToStatement: return ParenthesisLayout.CompactToStatement;
                        case ClauseAlignment.RightAlignedToStatement: return ParenthesisLayout.CompactRightAligned;
                        case ClauseAlignment.Tabbed: return ParenthesisLayout.CompactIndented;
                        default: return ParenthesisLayout.CompactToStatement;
                    }
                }
            }
            else
            {
                if (expand)
                {
                    // The closing alignment matters only in this expanded branch. ToClause gives
                    // ExpandedSplit, and any other value gives ExpandedSimple.
                    if (closingParenthesisAlignment == Format.Engine.Formatting.Options.ClosingParenthesisAlignment.ToClause)
                    {
                        return ParenthesisLayout.ExpandedSplit;
                    }
                    else
                    {
                        return ParenthesisLayout.ExpandedSimple;
                    }
                }
                else
                {
                    // In the compact branch without a chopped opening, both closing parenthesis
                    // options are discarded.
                    return ParenthesisLayout.CompactSimple;
                }
            }
        }

        /// <summary>
        /// This inverts the first branch of the conversion. Simple and Split layouts read back as
        /// Never, even if they were built from some other non-ChopAlways break type.
        /// </summary>
        public static BreakType OpeningParenthesisBreakType(this ParenthesisLayout layout)
        {
            switch (layout)
            {
                case ParenthesisLayout.CompactSimple:
                case ParenthesisLayout.ExpandedSimple:
                case ParenthesisLayout.ExpandedSplit:
                    return BreakType.Never;
                default:
                    return BreakType.ChopAlways;
            }
        }

        /// <summary>
        /// Simple and Split layouts hold no opening alignment and report ToStatement.
        /// </summary>
        public static ClauseAlignment OpeningParenthesisAlignment(this ParenthesisLayout layout)
        {
            switch (layout)
            {
                case ParenthesisLayout.CompactRightAligned:
                case ParenthesisLayout.ExpandedRightAligned:
                    return ClauseAlignment.RightAlignedToStatement;
                case ParenthesisLayout.CompactIndented:
                case ParenthesisLayout.ExpandedIndented:
                    return ClauseAlignment.Tabbed;
                default:
                    return ClauseAlignment.ToStatement;
            }
        }

        /// <summary>
        /// Every Compact layout keeps the closing parenthesis inline. This matches the conversion,
        /// which needs a new-line closing parenthesis before it will choose an Expanded layout.
        /// </summary>
        public static bool PlaceClosingParenthesisOnNewLine(this ParenthesisLayout layout)
        {
            switch (layout)
            {
                case ParenthesisLayout.CompactSimple:
                case ParenthesisLayout.CompactToStatement:
                case ParenthesisLayout.CompactRightAligned:
                case ParenthesisLayout.CompactIndented:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Only ExpandedSplit reports ToClause, so both compact and simple layouts read back as
        /// ToOpeningBracket.
        /// </summary>
        public static ClosingParenthesisAlignment ClosingParenthesisAlignment(this ParenthesisLayout layout)
        {
            switch (layout)
            {
                case ParenthesisLayout.ExpandedSplit:
                    return Format.Engine.Formatting.Options.ClosingParenthesisAlignment.ToClause;
                default:
                    return Format.Engine.Formatting.Options.ClosingParenthesisAlignment.ToOpeningBracket;
            }
        }

        /// <summary>
        /// Expanded layouts report ChopAlways even when they were built from
        /// ChopIfLongOrMultipleItems. A round trip therefore turns that setting into ChopAlways.
        /// </summary>
        public static BreakType ContentsBreakType(this ParenthesisLayout layout)
        {
            switch (layout)
            {
                case ParenthesisLayout.CompactSimple:
                case ParenthesisLayout.CompactToStatement:
                case ParenthesisLayout.CompactRightAligned:
                case ParenthesisLayout.CompactIndented:
                    return BreakType.Never;
                default:
                    return BreakType.ChopAlways;
            }
        }

        /// <summary>
        /// CompactToStatement, ExpandedToStatement and any unlisted value all go to
        /// ExpandedToStatement.
        /// </summary>
        public static ParenthesisLayout ToExpandedLayout(this ParenthesisLayout layout)
        {
            switch (layout)
            {
                case ParenthesisLayout.CompactSimple:
                case ParenthesisLayout.ExpandedSimple:
                    return ParenthesisLayout.ExpandedSimple;
                case ParenthesisLayout.CompactIndented:
                case ParenthesisLayout.ExpandedIndented:
                    return ParenthesisLayout.ExpandedIndented;
                case ParenthesisLayout.CompactRightAligned:
                case ParenthesisLayout.ExpandedRightAligned:
                    return ParenthesisLayout.ExpandedRightAligned;
                case ParenthesisLayout.ExpandedSplit:
                    return ParenthesisLayout.ExpandedSplit;
                default:
                    return ParenthesisLayout.ExpandedToStatement;
            }
        }

        /// <summary>
        /// ExpandedSplit has no compact form and becomes CompactSimple, so a later ToExpandedLayout
        /// gives ExpandedSimple, not ExpandedSplit.
        /// </summary>
        public static ParenthesisLayout ToCompactLayout(this ParenthesisLayout layout)
        {
            switch (layout)
            {
                case ParenthesisLayout.CompactSimple:
                case ParenthesisLayout.ExpandedSimple:
                case ParenthesisLayout.ExpandedSplit:
                    return ParenthesisLayout.CompactSimple;
                case ParenthesisLayout.CompactIndented:
                case ParenthesisLayout.ExpandedIndented:
                    return ParenthesisLayout.CompactIndented;
                case ParenthesisLayout.CompactRightAligned:
                case ParenthesisLayout.ExpandedRightAligned:
                    return ParenthesisLayout.CompactRightAligned;
                default:
                    return ParenthesisLayout.CompactToStatement;
            }
        }
    }
}
