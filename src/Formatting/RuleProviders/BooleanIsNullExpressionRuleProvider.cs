/*
 * Adds one whitespace rule for IS [NOT] NULL tests: the IS keyword gets BeforeAndAfter(true)
 * spacing in the shared AlignmentSets.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using JetBrains.Annotations;
using Microsoft.SqlServer.TransactSql.ScriptDom;
namespace Format.Engine.Formatting.RuleProviders
{
    internal class BooleanIsNullExpressionRuleProvider : IRuleProvider<BooleanIsNullExpression>
    {
        [NotNull] private readonly AlignmentSets _alignments;

        public BooleanIsNullExpressionRuleProvider([NotNull] AlignmentSets alignments)
        {
            _alignments = alignments;
        }

        public void ProvideFor(BooleanIsNullExpression fragment)
        {
            // Searching after the tested expression, not the whole fragment, means an IS inside
            // that expression can never be picked.
            var isToken = fragment.Expression.GetNonWhitespaceTokensAfterFragment().FirstTokenOfType(TSqlTokenType.Is);
            _alignments.GetOrCreateAlignmentSet(isToken)
                .SetWhitespace(new BeforeAndAfter(true));
        }
    }
}
