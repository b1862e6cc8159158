/*
 * Boolean operator alignment choices, numbered 1 to 5, so the default value 0 names no member.
 */
namespace Format.Engine.Formatting.Options
{
    public enum BooleanOperatorAlignment
    {
        ToStatement = 1,
        RightAlignedToStatement = 2,
        AlignedToList = 3,
        AsPartOfList = 4,
        Tabbed = 5,
    }
}
