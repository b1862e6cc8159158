/*
 * For a parenthesised query expression, gets or creates one alignment set and adds three things to
 * it: a clause break rule, a break rule named "Items" that uses FirstListItemBreakType, and
 * vertical linking of the "Items" tokens.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class QueryParenthesisExpressionRuleProvider: IRuleProvider<QueryParenthesisExpression>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public QueryParenthesisExpressionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(QueryParenthesisExpression fragment)
        {
            // All three calls pass the same fragment, so they configure one set. The "Items" name
            // ties the break rule to the vertical linking.
            _alignments.GetOrCreateAlignmentSet(fragment)
                .AddBreakRuleForClauses();
            _alignments.GetOrCreateAlignmentSet(fragment)
                .AddBreakRule(_options.FirstListItemBreakType, "Items");
            _alignments.GetOrCreateAlignmentSet(fragment)
                .AddVerticallyLinkedTokens("Items");
        }
    }
}
