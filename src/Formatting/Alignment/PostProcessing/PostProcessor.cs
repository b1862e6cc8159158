/*
 * Applies final layout adjustments to already-calculated token columns: line breaks first, then
 * vertical alignment. PostProcess sorts the alignment sets by token range. It runs break handling
 * over every set, then runs it again for sets holding a chop-multiple-lines break. Finally it runs
 * vertical handling for the sets that have verticals, ordered by VerticallyLinkedItemsComparer.
 * Breaks are carried out by PostProcessChopper and column shifts by PostProcessTokenOffsetter, all
 * working on the calculated alignment map shared with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Helpers.Comparers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection.Rules;

namespace Format.Engine.Formatting.Alignment.PostProcessing
{
    internal class PostProcessor
    {
        private readonly Trie.AlignmentSets _alignmentSets;

        private readonly Dictionary<TSqlParserToken, CalculatedAlignment> _calculatedAlignmentsMap;

        private readonly LayoutOptions _options;
        private readonly PostProcessChopper _postProcessChopper;
        private readonly PostProcessTokenOffsetter _postProcessTokenOffsetter;
        private readonly TabBehaviourHelper _tabBehaviourHelper;
        private readonly IList<TSqlParserToken> _tokens;

        public PostProcessor(
            [NotNull] Dictionary<TSqlParserToken, CalculatedAlignment> calculatedAlignmentsMap,
            [NotNull] Trie.AlignmentSets alignmentSets,
            [NotNull] LayoutOptions options,
            [NotNull] IList<TSqlParserToken> tokens,
            [NotNull] PostProcessTokenOffsetter postProcessTokenOffsetter,
            [NotNull] PostProcessChopper postProcessChopper,
            [NotNull] TabBehaviourHelper tabBehaviourHelper)
        {
            _options = options;
            _tokens = tokens;
            _calculatedAlignmentsMap = calculatedAlignmentsMap;
            _alignmentSets = alignmentSets;
            _postProcessTokenOffsetter = postProcessTokenOffsetter;
            _postProcessChopper = postProcessChopper;
            _tabBehaviourHelper = tabBehaviourHelper;
        }

        public void PostProcess()
        {
            // One sorted list feeds all three passes, so sets are visited in token-range order
            // each time.
            var orderedAlignmentSets = _alignmentSets.OrderBy(scope => scope.TokenRange, new TokenRangeComparer())
                                                     .ToList();

            foreach (var alignmentGroup in orderedAlignmentSets)
                DoBreakHandling(alignmentGroup);

            foreach (var alignmentGroup in orderedAlignmentSets)
            {
                // Any break that wants multiple lines causes a potential re-evaluation for all of its children
                if (alignmentGroup.Alignments.Breaks
                                  .Any(x => x.IsChopMultipleLinesBreakType()))
                    DoBreakHandling(alignmentGroup);
            }

            // Only sets that have verticals take part, ordered by their verticals rather than by
            // token range.
            foreach (var alignmentGroup in orderedAlignmentSets.Where(o => o.Alignments.Verticals.Any())
                                                               .OrderBy(alignmentGroup => alignmentGroup.Alignments
                                                                                                        .Verticals,
                                                                        new VerticallyLinkedItemsComparer()))
                DoVerticalHandling(alignmentGroup);
        }

        /// <summary>
        /// For each vertical, the target column is the largest column among the first vertical
        /// token or respected end point on each line. For a vertical token this is its start
        /// column; for an end point it is its end column. Example: starts 12 and 15 on two lines
        /// give 15, and an end point "abc" at 20 gives 23.
        /// </summary>
        private void DoVerticalHandling(IRangeWithAlignments alignmentGroup)
        {
            var verticals = alignmentGroup.Alignments.Verticals.Where(vertical => vertical.Tokens.Any());
            foreach (var vertical in verticals)
            {
                // Vertical tokens and end points are merged and sorted by offset, so First and
                // Last bound the whole span to scan.
                var tokensForMeasuring = vertical.Tokens.Union(vertical.UnalignedLineEndPoints)
                                                 .OrderBy(token => token.Offset).ToList();

                var interestedTokens = _tokens.NonWhitespaceTokensBetween(tokensForMeasuring.First(),
                                                                          tokensForMeasuring.Last(), true, true).ToList();

                var highestColumn = int.MinValue;
                var startOfLine = true;

                var shouldRespectUnalignedLineEndPoints =
                    ShouldRespectUnalignedLineEndPoints(vertical.Tokens, vertical.UnalignedLineEndPoints);

                foreach (var token in interestedTokens)
                {
                    var alignment = _calculatedAlignmentsMap[token];

                    // The first token is treated as a line start, and so is every token with line
                    // breaks before it; only the first contributing token after that counts.
                    if (alignment.LinesBefore > 0)
                        startOfLine = true;

                    if (vertical.Tokens.Contains(token))
                    {
                        if (startOfLine)
                        {
                            var tokenColumn = alignment.ActualColumn;
                            highestColumn = Math.Max(highestColumn, tokenColumn);
                            startOfLine = false;
                        }
                    }
                    else if (shouldRespectUnalignedLineEndPoints && vertical.UnalignedLineEndPoints.Contains(token))
                    {
                        if (startOfLine)
                        {
                            var tokenEndColumn = alignment.ActualColumn + alignment.Token.Text.Length;
                            highestColumn = Math.Max(highestColumn, tokenEndColumn);
                            startOfLine = false;
                        }
                    }
                }

                // A tab-stop vertical with AlignToTab, or tabs-only mode, passes the column
                // through NextTabColumnOrSelf.
                if (vertical.AsTabStop && _options.AlignToTab)
                {
                    highestColumn = _tabBehaviourHelper.NextTabColumnOrSelf(highestColumn);
                }
                else if (_options.SpacesOrTabs == TabBehaviour.OnlyTabs)
                {
                    highestColumn = _tabBehaviourHelper.NextTabColumnOrSelf(highestColumn);
                }

                // Tokens left of the target move right to it; tokens already past it stay where
                // they are.
                foreach (var token in vertical.Tokens)
                {
                    var alignment = _calculatedAlignmentsMap[token];
                    var offset = highestColumn - alignment.ActualColumn;

                    // Cannot decrease tokens that were preceded by a line break
                    if (offset < 0 || vertical.AsFragmentWrapPoint && alignment.LinesBefore > 0)
                        continue;

                    if (vertical.AsTabStop)
                        alignment.TabStop = true;

                    alignment.ActualColumn = highestColumn;

                    // A token already on the target (offset 0) only gets its column and tab-stop
                    // flag; a real move places its dependants first, then shifts the rest of its
                    // line.
                    if (offset > 0)
                    {
                        _postProcessTokenOffsetter.OffsetDependantsForVertical(token, alignment);
                        _postProcessTokenOffsetter.OffsetToEndOfLine(alignment, offset);
                    }
                }
            }
        }

        /// <summary>
        /// Every break from GetBreaksToApply is tested against the group's whole token range and
        /// chopped if any test passes.
        /// </summary>
        private void DoBreakHandling(IRangeWithAlignments alignmentGroup)
        {
            var breaksToApply = alignmentGroup.Alignments.GetBreaksToApply();
            foreach (var breakRule in breaksToApply)
            {
                if (ShouldBreak(breakRule, alignmentGroup.TokenRange))
                    _postProcessChopper.DoChop(breakRule);
            }
        }

        /// <summary>
        /// The three checks are independent and a rule may match more than one. Chop-if-long needs
        /// WrapLongLines and an over-long range. Chop-if-contains-newlines needs a line break
        /// inside the range. Chop-multiple-lines needs any token with lines before it.
        /// </summary>
        private bool ShouldBreak(BreakRule breakRule, TokenRange tokenRange)
        {
            if (breakRule.IsChopIfLongBreakType())
            {
                var tokens = _tokens.NonWhitespaceTokensBetween(tokenRange.Start, tokenRange.End, true, true).ToList();
                if (_options.WrapLongLines && IsOverWrapColumn(tokens))
                    return true;
            }

            if (breakRule.IsChopIfContainsNewLinesBreakType())
            {
                var tokens = _tokens.NonWhitespaceTokensBetween(tokenRange.Start, tokenRange.End, true, true)
                                 .ToList();
                if (TokenRangeContainsNewLines(breakRule, tokens))
                    return true;
            }

            if (breakRule.IsChopMultipleLinesBreakType())
            {
                var tokens = _tokens.NonWhitespaceTokensBetween(tokenRange.Start, tokenRange.End, false, true);
                if (HasLinesBefore(tokens))
                    return true;
            }

            return false;
        }

        private bool HasLinesBefore(IEnumerable<TSqlParserToken> tokens)
        {
            return tokens.Any(token => _calculatedAlignmentsMap[token].LinesBefore > 0);
        }

        /// <summary>
        /// End column is ActualColumn plus text length. With WrapColumn 80, a token at 75 of length
        /// 5 ends at 80, and 81 &gt; 80 wraps; one ending at 79 does not. Max needs at least one
        /// token.
        /// </summary>
        private bool IsOverWrapColumn(IEnumerable<TSqlParserToken> tokens)
        {
            var maxColumnEnd = tokens.Select(point => point.Text.Length + _calculatedAlignmentsMap[point].ActualColumn)
                                     .Max();
            return maxColumnEnd + 1 > _options.WrapColumn;
        }

        /// <summary>
        /// Skip(1) ignores the range's first token, so only a line break inside the range counts,
        /// and only for rules with multiple items.
        /// </summary>
        private bool TokenRangeContainsNewLines(BreakRule breakRule, IEnumerable<TSqlParserToken> tokens)
        {
            return breakRule.HasMultipleItems && tokens.Skip(1)
                                                       .Any(token => _calculatedAlignmentsMap[token].LinesBefore > 0);
        }

        /// <summary>
        /// End points are respected only when their offset span overlaps the vertical tokens' span.
        /// Example: tokens at 10..50 and end points at 60..70 give false. Both sequences are taken
        /// to be in offset order, and tokens must be non-empty, which DoVerticalHandling ensures.
        /// </summary>
        private static bool ShouldRespectUnalignedLineEndPoints(IEnumerable<TSqlParserToken> tokens,
                                                                IEnumerable<TSqlParserToken> unalignedLineEndPoints)
        {
            if (!unalignedLineEndPoints.Any())
                return false;

            if (unalignedLineEndPoints.Last().Offset < tokens.First().Offset)
                return false;

            return !(tokens.Last().Offset < unalignedLineEndPoints.First().Offset);
        }
    }
}
