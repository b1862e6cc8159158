/*
 * Adds rules for full-text catalog options. An ACCENT_SENSITIVITY option breaks its enclosing
 * catalog statement at the preceding WITH, and on/off options get the shared equals-sign rule.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class FullTextCatalogOptionRuleProvider : IRuleProvider<OnOffFullTextCatalogOption>, IRuleProvider<FullTextCatalogOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public FullTextCatalogOptionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(FullTextCatalogOption fragment)
        {
            // Other option kinds add no rule here. The lookup below throws if no
            // FullTextCatalogStatement is on the fragment stack.
            if (fragment.OptionKind == FullTextCatalogOptionKind.AccentSensitivity)
            {
                var topLevelFragment =
                    _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(FullTextCatalogStatement));
                var breakRule = _alignments.GetOrCreateAlignmentSet(topLevelFragment).AddBreakRuleForClauses();
                // The first WITH token before the option is taken as the break point for the
                // statement's clause breaker.
                var breakingToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                                            .FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(breakingToken);
            }
        }

        public void ProvideFor(OnOffFullTextCatalogOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
