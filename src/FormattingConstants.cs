namespace Format.Engine
{
    internal static class FormattingConstants
    {
        /// <summary>
        /// The names of the styles in EmbeddedStyles, the default style first.
        /// </summary>
        public static readonly string[] BuiltInStyleNames = { "Default" };
    }
}
