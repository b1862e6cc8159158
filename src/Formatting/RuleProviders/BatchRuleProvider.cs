/*
 * Sets the spacing after a GO batch separator. When the first non-comment token before a batch is
 * GO, the first non-whitespace token after it gets a whitespace count taken from LayoutOptions,
 * unless line spacing between statements is preserved.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class BatchRuleProvider : IRuleProvider<TSqlBatch>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public BatchRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(TSqlBatch fragment)
        {
            var goToken = fragment.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Go);
            if (goToken != null)
            {
                var whiteSpaceAfterGO = fragment.GetNonWhitespaceTokensAfterToken(goToken).FirstOrDefault();
                // The value passed is NumberOfEmptyLinesAfterBatchSeparator + 1, so a setting of 1
                // gives SetWhitespace(2). Nothing is set when no token follows GO.
                if (whiteSpaceAfterGO != null && !_options.PreserveLineSpacingBetweenStatements)
                    _alignments.GetOrCreateAlignmentSet(whiteSpaceAfterGO)
                        .SetWhitespace(_options.NumberOfEmptyLinesAfterBatchSeparator + 1);
            }
        }
    }
}
