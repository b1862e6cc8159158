/*
 * Adds equals-sign alignment rules for four kinds of principal option, using the shared alignment
 * sets and layout options. Literal, identifier and on/off options pass the whole fragment to
 * AddRuleForEquals. The password-alter option is handled token by token.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class PrincipalOptionsRuleProvider :
        IRuleProvider<LiteralPrincipalOption>, IRuleProvider<IdentifierPrincipalOption>,
        IRuleProvider<PasswordAlterPrincipalOption>, IRuleProvider<OnOffPrincipalOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public PrincipalOptionsRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(LiteralPrincipalOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(IdentifierPrincipalOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(OnOffPrincipalOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        /// <summary>
        /// Every EqualsSign token in this option gets its own rule. With both a new and an old
        /// password, for example, both equals signs are aligned rather than one rule being added
        /// for the whole fragment.
        /// </summary>
        public void ProvideFor(PasswordAlterPrincipalOption fragment)
        {
            foreach (var equals in fragment.GetNonWhitespaceTokens().AllOfType(TSqlTokenType.EqualsSign))
            {
                _alignments.AddRuleForEquals(equals, _options);
            }
        }
    }
}
