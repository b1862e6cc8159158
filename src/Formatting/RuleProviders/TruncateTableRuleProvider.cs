/*
 * Builds layout rules for a TRUNCATE TABLE statement. It aligns the statement after its leading
 * token and gives it a collapsible DDL alignment set with a clause break rule. Only when partition
 * ranges are present does it also break before WITH and align the parenthesised partition clause
 * and its list. The collaborating providers all receive the same AlignmentSets and LayoutOptions
 * passed to the constructor, so their rules land in one shared collection.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class TruncateTableRuleProvider : IRuleProvider<TruncateTableStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedExpressionRuleProvider _parenthesisedExpressionRuleProvider;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public TruncateTableRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = new ClauseAlignmentRuleProvider(_alignments, _options);
            // The ParenthesisRuleProvider is only needed by the expression provider, so it is kept
            // as a local rather than a field.
            var parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _parenthesisedExpressionRuleProvider = new ParenthesisedExpressionRuleProvider(_alignments, _options, parenthesisRuleProvider);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(TruncateTableStatement fragment)
        {
            // Holds the TRUNCATE keyword token, which is the anchor the parenthesised partition
            // clause is aligned to below.
            var firstTableToken = fragment
                .GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Truncate);
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var truncateTableAlignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            truncateTableAlignmentSet.SetCollapseForDdl(_options);

            var clauseBreaker = truncateTableAlignmentSet.AddBreakRuleForClauses();
            // Without partition ranges, the statement gets only the alignment and clause-break
            // rules above.
            if (fragment.PartitionRanges.Any())
            {
                var partitionsToken = fragment
                    .GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.With);
                clauseBreaker.BreakOn(partitionsToken);
                // Wraps the range from ContainingParentheses, contracted to this statement's
                // range, as a fragment over the same token stream so it can be handed to the
                // expression provider.
                var containingParentheses = fragment.ContainingParentheses().ContractRange(fragment).AsFakeFragment(fragment.ScriptTokenStream);
                _parenthesisedExpressionRuleProvider.AlignTo(containingParentheses, firstTableToken);

                var partitionsIdentifierToken = fragment
                    .GetNonWhitespaceTokens()
                    .FirstIdentifierToken("PARTITIONS");
                // The partition list is aligned to the PARTITIONS identifier rather than to
                // TRUNCATE, so its items line up relative to that keyword.
                _parenthesisedListRuleProvider.AlignListTo(fragment.PartitionRanges, partitionsIdentifierToken);
            }
        }
    }
}
