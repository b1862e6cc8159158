/*
 * Only when RETURN has an expression does this left-align the expression's alignment set relative
 * to the RETURN token, with one unit of whitespace; a bare RETURN gets no rules.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class ReturnStatementRuleProvider: IRuleProvider<ReturnStatement>
    {
        private readonly AlignmentSets _alignments;

        public ReturnStatementRuleProvider(AlignmentSets alignments)
        {
            _alignments = alignments;
        }

        public void ProvideFor(ReturnStatement fragment)
        {
            if (fragment.Expression != null)
            {
                var returnToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Return);
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment.Expression);
                // For RETURN @x, the set for @x is left-aligned relative to RETURN, and
                // SetWhitespace(1) fixes the gap between them.
                alignmentSet.SetRelativeAlignment(returnToken, AlignmentType.LeftAligned);
                alignmentSet.SetWhitespace(1);
            }
        }
    }
}
