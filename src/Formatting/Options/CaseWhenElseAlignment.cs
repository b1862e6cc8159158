/*
 * Alignment choices for CASE WHEN and ELSE, numbered from 1.
 */
namespace Format.Engine.Formatting.Options
{
    public enum CaseWhenElseAlignment
    {
        Tabbed = 1,
        ToCase = 2,
        ToFirstItem = 3,
    }
}
