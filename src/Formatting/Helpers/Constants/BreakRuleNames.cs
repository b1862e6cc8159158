namespace Format.Engine.Formatting.Helpers.Constants
{
    /// <summary>
    /// Names of break rules kept for reading older settings on upgrade.
    /// </summary>
    internal static class BreakRuleNames
    {
        #region Non-preventable breaks - never assigned IDs

        /// <summary>
        ///     Deprecated, used only upon upgrade
        /// </summary>
        public const string Items = "Items";

        /// <summary>
        ///     Deprecated, used only upon upgrade
        /// </summary>
        public const string Clause = "Clause";

        /// <summary>
        ///     Deprecated, used only upon upgrade
        /// </summary>
        public const string ListFormatter_Items = "ListFormatter_Items";

        /// <summary>
        ///     Deprecated, used only upon upgrade
        /// </summary>
        public const string ParenthesesFormatter_OpeningParenthesis = "ParenthesesFormatter_OpeningParenthesis";

        #endregion
    }
}
