/*
 * Option values for placing the AND of BETWEEN. ToBetween is zero, so it is the default.
 */
namespace Format.Engine.Formatting.Options
{
    public enum BetweenAndAlignment
    {
        ToBetween = 0,
        RightAlignedToBetween = 1,
        ToBeginningExpression = 2,
    }
}
