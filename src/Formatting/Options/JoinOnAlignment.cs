/*
 * Alignment choices for a join's ON, numbered 1 to 5.
 */
namespace Format.Engine.Formatting.Options
{
    public enum JoinOnAlignment
    {
        ToJoin = 1,
        RightAlignedToJoin = 2,
        RightAlignedToInner = 3,
        ToJoinTable = 4,
        TabbedFromJoin = 5,
    }
}
