/*
 * Lays out a set-operator query such as a UNION. The text after its first token is aligned to the
 * statement, and the query's items are grouped as vertically linked items under a list break rule.
 * A clause break rule lets the query break before the operator and before the second query.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    class BinaryQueryExpressionRuleProvider : IRuleProvider<BinaryQueryExpression>
    {
        readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        readonly AlignmentSets _alignments;
        readonly LayoutOptions _options;

        public BinaryQueryExpressionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            // One clause aligner is built per provider, with its alignment fixed to the statement.
            _clauseAlignmentRuleProvider = new ClauseAlignmentRuleProvider(_alignments, _options, ClauseAlignment.ToStatement);
        }

        public void ProvideFor(BinaryQueryExpression fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // The break rule and the vertical links both use the name "Items", which ties them to
            // the same group.
            _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(_options.FirstListItemBreakType, "Items");
            _alignments.GetOrCreateAlignmentSet(fragment).AddVerticallyLinkedTokens("Items");

            var bodyBreakRule = _alignments.GetOrCreateAlignmentSet(fragment)
                .AddBreakRuleForClauses();

            // The first token after the first query is the set operator, so the break can fall
            // before it. The second BreakOn allows a break before the second query.
            bodyBreakRule.BreakOn(fragment.FirstQueryExpression.GetNonWhitespaceTokensAfterFragment().FirstNonComment());
            bodyBreakRule.BreakOn(fragment.SecondQueryExpression);
        }
    }
}
