/*
 * Parenthesis layout choices with implicit values 0 to 8. Reordering members changes their stored
 * numbers.
 */
namespace Format.Engine.Formatting.Options
{
    public enum ParenthesisLayout
    {
        CompactSimple,
        CompactToStatement,
        CompactIndented,
        CompactRightAligned,
        ExpandedSimple,
        ExpandedSplit,
        ExpandedToStatement,
        ExpandedIndented,
        ExpandedRightAligned,
    }
}
