/*
 * Records the source's line breaks just inside BEGIN…END, atomic BEGIN…END, TRY and CATCH blocks
 * as whitespace on the shared alignment sets. The public method uses the rule providers to get the
 * delimiter tokens and the contents range for the block kind. The private overload then measures
 * the gap after the opening side and the gap before the closing token.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.RuleProviders;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers
{
    class ExistingBlockSpacingPreserver
    {
        private readonly AlignmentSets _alignments;

        public ExistingBlockSpacingPreserver(AlignmentSets alignments)
        {
            _alignments = alignments;
        }

        public void PreserveLineBreaksAroundBlockContents(TSqlFragment fragment)
        {
            // The atomic case is tested first because BeginEndAtomicBlockStatement derives from
            // BeginEndBlockStatement and would otherwise be taken by the next branch with its
            // plain begin-token lookup.
            if (fragment is BeginEndAtomicBlockStatement atomic)
            {
                var beginToken = BeginEndRuleProvider.GetAtomicBeginToken(atomic);
                var endToken = BeginEndRuleProvider.GetEndToken(atomic);
                var contentRange = BeginEndRuleProvider.GetAtomicContentsTokenRange(atomic);
                PreserveLineBreaksAroundBlockContents(atomic, contentRange, beginToken, endToken);
            }
            else if (fragment is BeginEndBlockStatement beginEnd)
            {
                var beginToken = BeginEndRuleProvider.GetBeginToken(beginEnd);
                var endToken = BeginEndRuleProvider.GetEndToken(beginEnd);
                var contentRange = BeginEndRuleProvider.GetContentsTokenRange(beginEnd);
                PreserveLineBreaksAroundBlockContents(beginEnd, contentRange, beginToken, endToken);
            }
            else if (fragment is TryCatchStatement tryCatchStatement)
            {
                var beginToken = TryCatchRuleProvider.GetTryBeginToken(tryCatchStatement);
                var endToken = TryCatchRuleProvider.GetTryEndToken(tryCatchStatement);
                var contentRange = TryCatchRuleProvider.GetTryContentsTokenRange(tryCatchStatement);
                PreserveLineBreaksAroundBlockContents(tryCatchStatement, contentRange, beginToken, endToken);

                // A TRY/CATCH has two bodies, so the same variables are reused for the CATCH body
                // once the TRY body is done.
                beginToken = TryCatchRuleProvider.GetCatchBeginToken(tryCatchStatement);
                endToken = TryCatchRuleProvider.GetCatchEndToken(tryCatchStatement);
                contentRange = TryCatchRuleProvider.GetCatchContentsTokenRange(tryCatchStatement);
                PreserveLineBreaksAroundBlockContents(tryCatchStatement, contentRange, beginToken, endToken);
            }
        }

        private void PreserveLineBreaksAroundBlockContents(TSqlFragment blockFragment, TokenRange blockContents, TSqlParserToken beginToken, TSqlParserToken endToken)
        {
            if (blockContents != null)
            {
                // The gap is measured from the nearest non-whitespace token before the contents
                // rather than from beginToken, so anything sitting between them becomes the
                // reference point.
                var previousToken = blockFragment.GetNonWhitespaceTokensBeforeToken(blockContents.Start).FirstOrDefault();
                AddLineBreaksBetween(previousToken, blockContents.Start);
                AddLineBreaksBetween(blockContents.End, endToken);
            }
            else
            {
                // With no contents range, the gap between the begin and end tokens themselves is
                // kept instead.
                AddLineBreaksBetween(beginToken, endToken);
            }
        }

        private void AddLineBreaksBetween(TSqlParserToken previousToken, TSqlParserToken token)
        {
            var lineDifference = token.LineDifference(previousToken);
            // Neighbours on the same line record nothing. For example, contents starting two lines
            // below BEGIN record 2 on the first content token.
            if (lineDifference > 0)
            {
                _alignments.GetOrCreateAlignmentSet(token).SetWhitespace(lineDifference);
            }
        }
    }
}
