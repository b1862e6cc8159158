/*
 * Carries out a break rule after layout by moving each break-point token onto a new line, then
 * shifting the rest of that line and any dependent tokens by the distance the break point moved.
 * The token-to-alignment map gives each alignment directly. The list copy of its values is
 * searched with CalculatedAlignmentComparer to find neighbours, so its order must match that
 * comparer. When commas take a space before them, commas next to the break points also gain that
 * space. Each rule is marked Performed at the end so it is not applied twice.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Helpers.Comparers;
using Format.Engine.Formatting.RuleCollection.Rules;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Alignment.PostProcessing
{
    internal class PostProcessChopper
    {
        /// <summary>
        /// Holds the same alignment objects as the map, so edits made through either one are seen
        /// by both.
        /// </summary>
        private readonly List<CalculatedAlignment> _calculatedAlignments;
        private readonly Dictionary<TSqlParserToken, CalculatedAlignment> _calculatedAlignmentsMap;
        private readonly LayoutOptions _options;
        private readonly PostProcessTokenOffsetter _postProcessTokenOffsetter;

        public PostProcessChopper(Dictionary<TSqlParserToken, CalculatedAlignment> calculatedAlignmentsMap, LayoutOptions options, PostProcessTokenOffsetter postProcessTokenOffsetter)
        {
            _calculatedAlignmentsMap = calculatedAlignmentsMap;
            _calculatedAlignments = _calculatedAlignmentsMap.Values.ToList();
            _options = options;
            _postProcessTokenOffsetter = postProcessTokenOffsetter;
        }

        public void DoChop(BreakRule breakRule)
        {
            // Needs at least one break point, because FixFirstCommaSpacing calls First on the
            // break points.
            if (_options.SpacesAroundCommas.Before)
            {
                FixFirstCommaSpacing(breakRule, _calculatedAlignments);
            }

            foreach (var breakPoint in breakRule.BreakPoints)
            {
                var breakAlignment = _calculatedAlignmentsMap[breakPoint];
                // Break points that already start a line are left unchanged.
                if (breakAlignment.LinesBefore <= 0)
                {
                    var column = breakAlignment.Column;
                    // When a wrapping anchor exists, the target is the anchor's actual column plus
                    // the offset. Example: anchor at 4 with offset 4 gives column 8.
                    if (breakAlignment.RelativelyAlignedToTokenForWrapping != null)
                    {
                        column = _calculatedAlignmentsMap[breakAlignment.RelativelyAlignedToTokenForWrapping]
                             .ActualColumn +
                                 breakAlignment
                                     .RelativeAlignmentOffset;
                    }

                    // Example: a break point at column 30 moving to 8 gives -22. Every later token
                    // on the line must then move by the same amount.
                    var columnOffset = column - breakAlignment.ActualColumn;
                 
                    // An ExpandedSimpleWrapBreakRule breaks only when this moves the token left;
                    // every other rule always breaks.
                    if (!(breakRule is ExpandedSimpleWrapBreakRule) || columnOffset < 0)
                    {
                        breakAlignment.LinesBefore = 1;
                        breakAlignment.ActualColumn = column;
                        // A comma that starts a line takes its trailing space from the options,
                        // not from its old spacing.
                        if (breakPoint.IsOfType(TSqlTokenType.Comma))
                        {
                            if (breakAlignment.SpaceAfter != _options.SpacesAroundCommas.After)
                            {
                                breakAlignment.SpaceAfter = _options.SpacesAroundCommas.After;
                                // The comma gains or loses its trailing space, so the later tokens
                                // move one column more or less.
                                columnOffset += _options.SpacesAroundCommas.After ? 1 : -1;
                            }
                        }
                        else if (_options.SpacesAroundCommas.Before)
                        {
                            // The alignment that follows the break point in comparer order is
                            // checked, and if it is a comma it gets its space before.
                            var index = _calculatedAlignments.BinaryIndexOf(breakAlignment,
                                CalculatedAlignmentComparer.Instance) + 1;
                            if (index < _calculatedAlignments.Count)
                            {
                                AddSpaceBeforeCommaAlignmentIfNeeded(_calculatedAlignments[index]);
                            }
                        }

                        // When the column is unchanged, the rest of the line and the dependent
                        // tokens are not moved.
                        if (columnOffset != 0)
                        {
                            // The rest of the line is shifted first, and then the tokens that
                            // depend on the break point follow it.
                            _postProcessTokenOffsetter.OffsetToEndOfLine(breakAlignment, columnOffset);
                            _postProcessTokenOffsetter.OffsetDependants(breakPoint, breakAlignment, false, false);
                        }
                    }
                }
            }


            // GetBreaksToApply filters out performed rules, so this rule is not chopped again.
            breakRule.Performed = true;
        }

        private void FixFirstCommaSpacing(BreakRule breakRule, IList<CalculatedAlignment> calculatedAlignemnts)
        {
            // Searches backwards from the first break point, skips comments, and checks only the
            // nearest token that is not a comment.
            var lastNonCommaAlignment = _calculatedAlignmentsMap[breakRule.BreakPoints.First()];

            // If the search result is -1, the loop starts at -2 and does not run.
            for (var index = calculatedAlignemnts.BinaryIndexOf(lastNonCommaAlignment, CalculatedAlignmentComparer.Instance) - 1; index >= 0; index--)
            {
                var alignment = calculatedAlignemnts[index];
                if (alignment.Token.IsComment())
                {
                    continue;
                }

                AddSpaceBeforeCommaAlignmentIfNeeded(alignment);
                break;
            }
        }

        /// <summary>
        /// Only a comma without a space before it changes. It moves right one column only when it
        /// is at column 0 or shares a line with the token before it, so a comma that starts a later
        /// line keeps its column.
        /// </summary>
        private static void AddSpaceBeforeCommaAlignmentIfNeeded(CalculatedAlignment commaAlignment)
        {
            if (commaAlignment.Token.IsOfType(TSqlTokenType.Comma) && commaAlignment.SpaceBefore == false)
            {
                commaAlignment.SpaceBefore = true;
                if (commaAlignment.ActualColumn == 0 || commaAlignment.LinesBefore == 0)
                {
                    ++commaAlignment.ActualColumn;
                }
            }
        }
    }
}
