/*
 * Lays out COMMIT TRANSACTION statements with DDL-style collapsing and clause alignment after the
 * first token. When DELAYED_DURABILITY is written, it breaks on WITH and wraps the option in a
 * synthetic fragment so parenthesis and equals rules can treat it as a unit.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class TransactionRuleProvider : IRuleProvider<CommitTransactionStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public TransactionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options, placeClosingParenthesisOnNewLine: false);
        }

        public void ProvideFor(CommitTransactionStatement fragment)
        {
            _alignments.GetOrCreateAlignmentSet(fragment)
                .SetCollapseForDdl(_options);
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // NotSet means no WITH clause was written, so no further rules apply.
            if (fragment.DelayedDurabilityOption != OptionState.NotSet)
            {
                var withClause = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(withClause);

                var delayedDurabilityIdentifier = fragment.GetNonWhitespaceTokens()
                    .FirstIdentifierToken("DELAYED_DURABILITY");
                // Index 1 skips one token: in "DELAYED_DURABILITY = ON )", index 0 is '=' and
                // index 1 is ON.
                var afterIdentifierToken =
                    fragment.GetNonWhitespaceTokensAfterToken(delayedDurabilityIdentifier)
                        .ElementAtOrDefault(1);

                // The synthetic fragment spans from DELAYED_DURABILITY to that token in the same
                // token stream, so it covers exactly "DELAYED_DURABILITY = ON".
                var syntheticFragment =
                    new FakeFragment(
                        fragment.ScriptTokenStream,
                        delayedDurabilityIdentifier,
                        afterIdentifierToken);

                // The option is aligned in parentheses under WITH, and its '=' gets the same
                // equals rule used for other options.
                _parenthesisRuleProvider.AlignTo(syntheticFragment, withClause);
                _alignments.AddRuleForEquals(syntheticFragment, _options);
            }
        }
    }
}
