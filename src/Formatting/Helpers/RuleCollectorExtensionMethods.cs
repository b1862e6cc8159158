/*
 * Registers alignment rules for equals signs. The fragment overload finds the first non-whitespace
 * equals token and passes it to the token overload. That overload gets or creates the token's
 * alignment set and gives it the comparison-operator spacing.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers
{
    internal static class RuleCollectorExtensionMethods
    {
        public static void AddRuleForEquals(this AlignmentSets alignmentSets, TSqlFragment fragment, LayoutOptions options)
        {
            // Fragments without token information are skipped, since no equals token could be
            // found in them.
            if (!fragment.HasTokenInformation()) return;
            var firstEquals = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.EqualsSign);
            if (firstEquals != null)
            {
                alignmentSets.AddRuleForEquals(firstEquals, options);
            }
        }

        public static void AddRuleForEquals(this AlignmentSets alignmentSets, TSqlParserToken equalsToken, LayoutOptions options)
        {
            if (equalsToken == null) return;
            // Equals tokens that share an alignment set all receive the same whitespace setting.
            AlignmentSet alignmentSet = alignmentSets.GetOrCreateAlignmentSet(equalsToken);
            alignmentSet.SetWhitespace(options.SpacesAroundComparisonOperators);
        }
    }
}
