/*
 * Alignment choices for CASE END, numbered from 1; default 0 names none.
 */
namespace Format.Engine.Formatting.Options
{
    public enum CaseEndAlignment
    {
        ToCase = 1,
        ToWhen = 2,
        RightAlignedToWhen = 3,
    }
}
