/*
 * Computes the column that a relatively aligned token should move to after layout, and never moves
 * a token left of where it already is. A token that starts a line, or has no previous alignment,
 * is placed from the column of the token it is aligned to plus its offset. A token that follows
 * another on the same line is placed right after that token's text. Anchor columns come from the
 * token-to-alignment map that the other post-processing steps share.
 */
using System.Collections.Generic;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Alignment.PostProcessing
{
    internal class OffsetIfBrokenTokenColumnCalculator
    {
        private readonly Dictionary<TSqlParserToken, CalculatedAlignment> _calculatedAlignmentsMap;
        private readonly LayoutOptions _options;

        public OffsetIfBrokenTokenColumnCalculator(Dictionary<TSqlParserToken, CalculatedAlignment> calculatedAlignmentsMap, LayoutOptions options)
        {
            _calculatedAlignmentsMap = calculatedAlignmentsMap;
            _options = options;
        }

        /// <summary>
        /// The result is the larger of the target and the current ActualColumn, and a token with no
        /// relative anchor keeps its column. Example: anchor at column 10 with offset 4 gives 14,
        /// so an actual column of 12 returns 14 and an actual column of 16 returns 16.
        /// </summary>
        public int GetNewColumnForAlignment(CalculatedAlignment alignment, CalculatedAlignment previousAlignment)
        {
            if (alignment.RelativelyAlignedToToken != null)
            {
                // Line breaks before the token mean it begins a new line, so only the anchor
                // matters; otherwise it sits right after the previous token on the same line.
                var columnPositionToSet = (previousAlignment == null || alignment.LinesBefore > 0)
                    ? GetFirstItemColumnPosition(alignment)
                    : GetSubsequentColumnPosition(alignment, previousAlignment);

                if (columnPositionToSet > alignment.ActualColumn)
                {
                    return columnPositionToSet;
                }
            }

            return alignment.ActualColumn;
        }

        private int GetFirstItemColumnPosition(CalculatedAlignment alignment)
        {
            // The anchor must have an entry in the map, because the Dictionary indexer throws
            // KeyNotFoundException for a missing key.
            return _calculatedAlignmentsMap[alignment.RelativelyAlignedToToken].ActualColumn +
                   alignment.RelativeAlignmentOffset;
        }

        private int GetSubsequentColumnPosition(CalculatedAlignment alignment, CalculatedAlignment previousAlignment)
        {
            // The previous token's length is measured at its own start column with the layout
            // options. Example: "AS" at column 8 ends at 10.
            var columnPositionToSet = previousAlignment.ActualColumn +
                                      previousAlignment.Token.Text.TrueTextLength(
                                          previousAlignment.ActualColumn, _options);

            // A single space is added when either side asks for one, so "AS" at column 8 puts the
            // next token at 11, even when both sides ask for a space.
            if (previousAlignment.SpaceAfter || alignment.SpaceBefore)
            {
                columnPositionToSet++;
            }

            return columnPositionToSet;
        }
    }
}
