/*
 * Maps a clause alignment to left or right alignment: only RightAlignedToStatement counts as
 * right-aligned.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Options;

namespace Format.Engine.Formatting.Helpers
{
    public static class ListIndentationHelpers
    {
        public static bool IsLeftAligned(this ClauseAlignment alignment)
        {
            return alignment != ClauseAlignment.RightAlignedToStatement;
        }

        internal static AlignmentType AsAlignmentType(this ClauseAlignment clauseAlignment)
        {
            return clauseAlignment.IsLeftAligned() ? AlignmentType.LeftAligned : AlignmentType.RightAligned;
        }
    }
}
