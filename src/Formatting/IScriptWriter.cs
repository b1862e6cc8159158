namespace Format.Engine.Formatting
{
    public interface IScriptWriter
    {
        /// <summary>
        ///     Appends the text to the script that this writer is working on.
        ///     It also maps the offset to the true original script offset.
        ///     Useful for deducing the true source location based on the formatted location.
        /// </summary>
        /// <param name="tokenText">The text to input into the script being generated</param>
        /// <param name="tokenOffsetInOriginalScript">The offset of the token in the original text that we are appending</param>
        void Append(string tokenText, int tokenOffsetInOriginalScript);
    }
}
