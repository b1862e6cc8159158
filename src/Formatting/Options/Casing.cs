/*
 * Keyword casing choices, numbered 1 to 5; LeaveAsIs is 1, not 0.
 */
namespace Format.Engine.Formatting.Options
{
    public enum Casing
    {
        LeaveAsIs = 1,
        Lowercase = 2,
        Uppercase = 3,
        LowerCamelCase = 4,
        UpperCamelCase = 5,
    }
}
