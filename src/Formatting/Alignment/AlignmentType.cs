/*
 * Enumerates five alignment kinds a token can be placed with.
 */
namespace Format.Engine.Formatting.Alignment
{
    internal enum AlignmentType
    {
        LeftAligned,
        RightAligned,
        LeftAlignedToEnd,
        RightAlignedToStart,
        LeftAlignedAfterSpace
    }
}
