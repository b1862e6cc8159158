/*
 * Whitespace before a semicolon: none, a space, or a newline.
 */
namespace Format.Engine.Formatting.Options
{
    public enum SemicolonWhitespace
    {
        None = 1,
        SpaceBefore = 2,
        NewlineBefore = 3,
    }
}
