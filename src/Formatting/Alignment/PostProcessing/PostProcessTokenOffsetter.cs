/*
 * Shifts calculated token columns to the right after a token has moved, carrying the shift along
 * the rest of its line and into tokens aligned relative to a moved token. The constructor takes
 * the alignment map's values as a list and builds a lookup from each anchor token to the tokens
 * aligned relative to it. OffsetToEndOfLine walks that list forward until a line break.
 * OffsetDependants and OffsetDependantsForVertical place a token's dependants and call
 * OffsetToEndOfLine for them, recursing through chains of dependants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Helpers.Comparers;

namespace Format.Engine.Formatting.Alignment.PostProcessing
{
    internal class PostProcessTokenOffsetter
    {
        private readonly List<CalculatedAlignment> _calculatedAlignments;

        private readonly Dictionary<TSqlParserToken, CalculatedAlignment> _calculatedAlignmentsMap;

        /// <summary>
        /// Maps an anchor token to every token whose RelativelyAlignedToToken is that anchor;
        /// tokens with no anchor are absent, and a token aligned to itself appears under its own
        /// key.
        /// </summary>
        private readonly ILookup<TSqlParserToken, TSqlParserToken> _dependancyLookup;
        private readonly IList<TSqlParserToken> _tokens;

        public PostProcessTokenOffsetter([NotNull] IList<TSqlParserToken> tokens,
                                         [NotNull] Dictionary<TSqlParserToken, CalculatedAlignment> calculatedAlignmentsMap)
        {
            _tokens = tokens;
            _calculatedAlignmentsMap = calculatedAlignmentsMap;
            _calculatedAlignments = calculatedAlignmentsMap.Values.ToList();

            // Built once from the snapshot, so anchors assigned after construction are not seen.
            _dependancyLookup = _calculatedAlignments.Where(item => item.RelativelyAlignedToToken != null)
                                                     .ToLookup(item => item.RelativelyAlignedToToken, item => item.Token);
        }

        public void OffsetToEndOfLine(CalculatedAlignment alignment, int columnOffset)
        {
            // Starting at the given alignment, for all proceeding tokens on the current line, incrementally offset token and all dependencies
            var offsetBySortedTokenIndex = _calculatedAlignments.BinaryIndexOf(alignment, CalculatedAlignmentComparer.Instance) +
                                           1;
            var currentAlignment = alignment;
            for (var index = offsetBySortedTokenIndex; index < _calculatedAlignments.Count; index++)
            {
                var otherAlignment = _calculatedAlignments[index];
                // The walk stops at the first token that starts a new line, or when the previous
                // token itself contains line breaks, because later tokens then lie on another
                // line.
                if (otherAlignment.LinesBefore > 0 || currentAlignment.Token.HasNewLines())
                    break;

                // A token anchored to something other than the token just before it must keep its
                // distance from that anchor, so the shift may have to grow.
                if (otherAlignment.RelativelyAlignedToToken != null &&
                    otherAlignment.RelativelyAlignedToToken != currentAlignment.Token)
                {
                    var otherRelativeAlignment = _calculatedAlignmentsMap[otherAlignment.RelativelyAlignedToToken];
                    // Example: anchor at column 20 and token at 12 give 8; if the anchor starts
                    // its own line and is not suppressed by OffsetIfBroken,
                    // RelativeAlignmentOffset is added.
                    var relativeOffset = otherRelativeAlignment.ActualColumn - otherAlignment.ActualColumn;
                    if (otherRelativeAlignment.OffsetIfBroken == null ||
                        otherRelativeAlignment.OffsetIfBroken.ShouldOffset)
                    {
                        if (otherRelativeAlignment.LinesBefore > 0)
                            relativeOffset += otherAlignment.RelativeAlignmentOffset;
                    }
                    // The shift only grows: with columnOffset 3 and relativeOffset 8, this token
                    // and every later one on the line move by 8.
                    columnOffset = Math.Max(columnOffset, relativeOffset);
                }

                otherAlignment.ActualColumn += columnOffset;
                // Tokens anchored to the moved token are repositioned right away, so their lines
                // follow this shift.
                OffsetDependants(otherAlignment.Token, otherAlignment);

                currentAlignment = otherAlignment;
                // A multi-line token ends the walk when its column before this shift is left of
                // ColumnOfEndOfToken.
                if (currentAlignment.Token.HasNewLines() &&
                    currentAlignment.ActualColumn - columnOffset <
                    currentAlignment.Token.ColumnOfEndOfToken())
                    return;
            }
        }

        /// <summary>
        /// For each dependant that starts a new line, or for every dependant when forceOffset is
        /// set, TryApplyAlignment sets its column. The rest of its line is then pushed by the same
        /// amount. With positiveOffsetsOnly, a dependant that would move left is left untouched.
        /// Nested calls use the default flags.
        /// </summary>
        public void OffsetDependants(TSqlParserToken token, CalculatedAlignment alignment,
                                     bool forceOffset = false,
                                     bool positiveOffsetsOnly = false)
        {
            //Offset dependants of this token
            if (_dependancyLookup.Contains(token))
            {
                foreach (var dependantToken in _dependancyLookup[token])
                {
                    var dependantAlignment = _calculatedAlignmentsMap[dependantToken];

                    if (forceOffset || dependantAlignment.LinesBefore > 0)
                    {
                        int offset;

                        if (TryApplyAlignment(alignment, dependantAlignment, positiveOffsetsOnly, out offset))
                        {
                            OffsetToEndOfLine(dependantAlignment, offset);
                            // A token listed as its own dependant would call this method again
                            // with the same arguments and never finish, so the recursion skips it.
                            if (dependantToken != token)
                            {
                                OffsetDependants(dependantToken, dependantAlignment);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Variant used after vertical alignment. Dependants are skipped until the first one
        /// separated from the token by a line break; from then on every remaining dependant is
        /// handled, and only rightward moves are applied.
        /// </summary>
        public void OffsetDependantsForVertical(TSqlParserToken token, CalculatedAlignment alignment)
        {
            var processedNewLine = false;
            //Offset dependants of this token
            if (_dependancyLookup.Contains(token))
            {
                foreach (var dependantToken in _dependancyLookup[token])
                {
                    var dependantAlignment = _calculatedAlignmentsMap[dependantToken];

                    // Latch: once one dependant is found on a new line, later dependants are not
                    // checked again.
                    if (!processedNewLine)
                    {
                        if (!DependencyIsOnNewLine(token, dependantToken, _calculatedAlignmentsMap))
                        {
                            continue;
                        }

                        processedNewLine = true;
                    }

                    int offset;

                    if (TryApplyAlignment(alignment, dependantAlignment, true, out offset))
                    {
                        // Here the dependant's own dependants are placed before its line is
                        // shifted, the reverse of OffsetDependants.
                        if (dependantToken != token)
                        {
                            OffsetDependantsForVertical(dependantToken, dependantAlignment);
                        }

                        OffsetToEndOfLine(dependantAlignment, offset);
                    }
                }
            }
        }

        /// <summary>
        /// The target column is the anchor's Column, or the anchor's ActualColumn plus
        /// RelativeAlignmentOffset when the dependant has an anchor. Example: anchor ActualColumn
        /// 10, offset 4, dependant at 11 gives target 14 and out offset 3. A dependant at 16 gives
        /// -2, which is rejected when positiveOffsetsOnly is set.
        /// </summary>
        private static bool TryApplyAlignment(CalculatedAlignment alignment, CalculatedAlignment dependantAlignment,
                                              bool positiveOffsetsOnly,
                                              out int offset)
        {
            var columnToMoveTo = alignment.Column;
            if (dependantAlignment.RelativelyAlignedToToken != null)
            {
                columnToMoveTo = alignment.ActualColumn + dependantAlignment.RelativeAlignmentOffset;
            }

            offset = columnToMoveTo - dependantAlignment.ActualColumn;

            if (positiveOffsetsOnly && offset < 0)
                return false;

            dependantAlignment.ActualColumn = columnToMoveTo;
            return true;
        }

        /// <summary>
        /// True when any token NonWhitespaceTokensBetween returns for the pair starts a new line;
        /// every such token must be in the map, or the indexer throws KeyNotFoundException.
        /// </summary>
        private bool DependencyIsOnNewLine(TSqlParserToken token, TSqlParserToken dependantToken,
                                           IDictionary<TSqlParserToken, CalculatedAlignment> calculatedAlignmentsMap)
        {
            return _tokens.NonWhitespaceTokensBetween(token, dependantToken, false, true)
                          .Select(interimToken => calculatedAlignmentsMap[interimToken])
                          .Any(alignment => alignment.LinesBefore > 0);
        }
    }
}
