/*
 * When the first WHEN goes on a new line; values 1 to 3.
 */
namespace Format.Engine.Formatting.Options
{
    public enum CasePlaceFirstWhenOnNewLine
    {
        Always = 1,
        IfTheresAnInputExpression = 2,
        Never = 3,
    }
}
