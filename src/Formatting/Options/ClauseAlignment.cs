/*
 * Alignment choices for statement clauses, numbered 1 to 4.
 */
namespace Format.Engine.Formatting.Options
{
    public enum ClauseAlignment
    {
        ToStatement = 1,
        RightAlignedToStatement = 2,
        AsPartOfList = 3,
        Tabbed = 4,
    }
}
