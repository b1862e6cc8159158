namespace Format.Engine.Formatting.Helpers.Constants
{
    /// <summary>
    /// Lookup to avoid using StringComparer while trying to get formatReason.
    /// When performing format reasons text comparison -> we do not want to fallback to sensitivity options.
    /// </summary>
    internal static class VerticallyLinkedTokenRuleNames
    {
        /// <summary>
        /// Matched with ordinal text comparison like the keyword names, so the casing "Items" is
        /// significant.
        /// </summary>
        public const string Items = "Items";
    }
}
