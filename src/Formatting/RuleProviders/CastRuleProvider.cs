/*
 * Adds whitespace rules for CAST and TRY_CAST calls. Both set whitespace on the AS token before
 * the target data type, and CAST also sets it on a COLLATE token when one is present.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CastRuleProvider : IRuleProvider<CastCall>, IRuleProvider<TryCastCall>
    {
        private readonly AlignmentSets _alignments;

        public CastRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
        }

        public void ProvideFor(CastCall fragment)
        {
            AddWhitespaceBeforeAsTokenRule(fragment.DataType);
            // A CAST without COLLATE gives no token here, and the null check skips the rule.
            var beforeNested=fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Collate);
            if(beforeNested!=null)
                _alignments.GetOrCreateAlignmentSet(beforeNested)
                    .SetWhitespace(0, true, false, false);
        }

        public void ProvideFor(TryCastCall fragment)
        {
            AddWhitespaceBeforeAsTokenRule(fragment.DataType);
        }

        private void AddWhitespaceBeforeAsTokenRule(DataTypeReference dataType)
        {
            // AS is taken as the first non-comment token before the data type and kept only when
            // it is the AS keyword.
            var asToken =
                dataType.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.As);
            _alignments.GetOrCreateAlignmentSet(asToken)
                .SetWhitespace(0, true, false, false);
        }
    }
}
