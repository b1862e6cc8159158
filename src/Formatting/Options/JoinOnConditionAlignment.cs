/*
 * Alignment choices for join conditions, numbered 1 to 4.
 */
namespace Format.Engine.Formatting.Options
{
    public enum JoinOnConditionAlignment
    {
        ToInner = 1,
        ToJoinTable = 2,
        Tabbed = 3,
        ToOnKeyword = 4
    }
}
