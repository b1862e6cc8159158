/*
 * Alignment choices for CASE result expressions, numbered 1 to 3.
 */
namespace Format.Engine.Formatting.Options
{
    public enum CaseExpressionAlignment
    {
        Tabbed = 1,
        ToWhen = 2,
        ToWhenExpression = 3,
    }
}
