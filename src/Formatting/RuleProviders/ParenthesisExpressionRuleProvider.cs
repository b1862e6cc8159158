/*
 * Keeps a parenthesised expression's contents aligned to its opening parenthesis. Line breaks
 * inside the parentheses are suppressed, so a parenthesised expression is not split by this
 * provider.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class ParenthesisExpressionRuleProvider : IRuleProvider<ParenthesisExpression>
    {
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public ParenthesisExpressionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _parenthesisRuleProvider =
                new ParenthesisRuleProvider(alignments, options, suppressLineBreaks: true);
        }

        public void ProvideFor(ParenthesisExpression fragment)
        {
            var containingParentheses = fragment.ContainingParentheses();
            // The opening parenthesis is both the start of the range and the alignment anchor. The
            // closing parenthesis ends the range.
            _parenthesisRuleProvider.AlignTo(containingParentheses.Start, containingParentheses.End, fragment, containingParentheses.Start);
        }
    }
}
