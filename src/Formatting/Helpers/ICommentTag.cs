namespace Format.Engine.Formatting.Helpers
{
    /// <summary>
    /// A comment that carries an instruction to the formatter, such as turning formatting off.
    /// </summary>
    internal interface ICommentTag
    {
    }
}
