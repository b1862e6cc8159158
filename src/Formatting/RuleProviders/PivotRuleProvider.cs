/*
 * Sets layout rules for PIVOT and UNPIVOT table references; both public overloads turn their IN
 * columns into a plain fragment list and call one shared private routine. That routine adds breaks
 * before the PIVOT/UNPIVOT keyword and before FOR to the enclosing statement's "Clause" breaker.
 * It aligns the parenthesised body after its opening parenthesis and relative to the keyword. It
 * then passes the IN column list to a list provider built from the InValues options. The enclosing
 * SELECT or UPDATE specification must already be on the fragment stack with an alignment set
 * holding a "Clause" breaker, because the routine looks these up and does not create them.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class PivotRuleProvider : IRuleProvider<PivotedTableReference>, IRuleProvider<UnpivotedTableReference>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ParenthesisedExpressionRuleProvider _parenthesisedExpressionRuleProvider;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public PivotRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;

            _clauseAlignmentRuleProvider = new ClauseAlignmentRuleProvider(_alignments, options);
            _parenthesisedExpressionRuleProvider = new ParenthesisedExpressionRuleProvider(_alignments, options);

            // The IN column list reuses the InValues* break and parenthesis options, so pivot
            // column lists follow the same settings as IN value lists.
            var inValuesListRuleProvider = new ListRuleProvider(_alignments, options, options.InValuesFirstItemBreakType,
                options.InValuesSubsequentListItemsBreakType);
            var inValuesParenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, options,
                openingParenthesisBreakType: options.InValuesOpeningParenthesisBreakType,
                openingParenthesisAlignment: options.InValuesOpeningParenthesisAlignment);
            _parenthesisedListRuleProvider =
                new ParenthesisedListRuleProvider(_alignments, options, inValuesListRuleProvider,
                    inValuesParenthesisRuleProvider);
        }

        public void ProvideFor(PivotedTableReference fragment)
        {
            // The cast to TSqlFragment lets pivot and unpivot column collections share the
            // IList<TSqlFragment> parameter of the private routine.
            var inColumns = fragment.InColumns.Cast<TSqlFragment>().ToList();

            ProvideFor(fragment, TSqlTokenType.Pivot, fragment.PivotColumn, inColumns);
        }

        public void ProvideFor(UnpivotedTableReference fragment)
        {
            var inColumns = fragment.InColumns.Cast<TSqlFragment>().ToList();

            ProvideFor(fragment, TSqlTokenType.Unpivot, fragment.PivotColumn, inColumns);
        }

        private void ProvideFor(TSqlFragment tableReferenceFragment, TSqlTokenType pivotTokenType,
            TSqlFragment pivotColumn, IList<TSqlFragment> inColumns)
        {
            //We need to run this breaker rule on the statement's alignment set (SELECT, UPDATE etc...), otherwise
            //we end up doing a recursive solve that requires a bit of hand wavy hacking to get break rule to provide
            //the correct first break
            var statementFragment = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(QuerySpecification),
                typeof(UpdateSpecification));
            // Because the breaker belongs to the outer statement's set, the PIVOT and FOR breaks
            // join that query's clause breaks and do not form a nested set.
            var breakRule = _alignments.GetAlignmentSet(statementFragment).GetBreakerWithName("Clause");

            // This keyword token is the anchor that the body parentheses are aligned to further
            // down.
            var pivotToken = tableReferenceFragment.GetNonWhitespaceTokens().FirstTokenOfType(pivotTokenType);
            breakRule.BreakOn(pivotToken);

            // The opening parenthesis is the first one after the keyword. The closing one is found
            // by scanning the fragment backwards. The range therefore spans the whole body even
            // when the aggregate call or the IN list has parentheses of its own.
            var openingParen = tableReferenceFragment
                .GetNonWhitespaceTokensAfterToken(pivotToken)
                .FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            var closingParen = tableReferenceFragment.GetNonWhitespaceTokensReversed()
                .FirstTokenOfType(TSqlTokenType.RightParenthesis);
            var contractedTokenRange = new TokenRange(openingParen, closingParen)
                .ContractRange(tableReferenceFragment);

            // The fake fragment covers the bracketed token range, which has no syntax node of its
            // own, so that the fragment-based clause and parenthesis providers can be applied to
            // it.
            var fake = contractedTokenRange.AsFakeFragment(tableReferenceFragment.ScriptTokenStream);
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fake);
            _parenthesisedExpressionRuleProvider.AlignTo(fake, pivotToken);

            // FOR is taken as the first non-comment token before the pivot column, filtered by
            // IfOfType, and that result goes straight to BreakOn.
            var inColumnsBreakToken = pivotColumn.GetNonWhitespaceTokensBeforeFragment().FirstNonComment()
                .IfOfType(TSqlTokenType.For);

            breakRule.BreakOn(inColumnsBreakToken);

            // An empty IN list skips list alignment, but the FOR break above is still registered.
            if (inColumns.Any())
            {
                _parenthesisedListRuleProvider.AlignListTo(inColumns, inColumnsBreakToken);
            }
        }
    }
}
