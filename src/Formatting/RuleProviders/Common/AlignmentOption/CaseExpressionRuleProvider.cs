/*
 * Positions the parts of a CASE expression according to the layout options. AlignCaseWhenElse
 * places a WHEN or ELSE token relative to the CASE token or to the first item after it.
 * AlignCaseExpression places the expression that follows a WHEN or ELSE. Each call gets or creates
 * the alignment set keyed by the token being placed, so repeated calls act on the same set.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders.Common.AlignmentOption
{
    internal class CaseExpressionRuleProvider
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        public CaseExpressionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void AlignCaseWhenElse(TSqlParserToken clauseToken, TSqlParserToken whenOrElseToken,
            TSqlParserToken firstItemToken)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(whenOrElseToken);
            switch (_options.CaseWhenElseAlignment)
            {
                case CaseWhenElseAlignment.ToCase:
                    alignmentSet.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
                    break;
                case CaseWhenElseAlignment.Tabbed:
                    alignmentSet.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
                    // Tabbed left-aligns to CASE and then raises the offset to at least the tab
                    // width.
                    alignmentSet.IndentByTab(_options);
                    break;
                case CaseWhenElseAlignment.ToFirstItem:
                    // Without a first item, alignment falls back to CASE plus the length of "CASE
                    // " (5). For example, CASE at column 4 puts WHEN at column 9, where an item
                    // after "CASE " would begin.
                    if (firstItemToken == null)
                    {
                        alignmentSet.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
                        alignmentSet.AddOffset("CASE ".Length);
                    }
                    else
                    {
                        alignmentSet.SetRelativeAlignment(firstItemToken, AlignmentType.LeftAligned);
                    }
                    break;
            }
        }

        public void AlignCaseExpression(TSqlParserToken whenOrElseToken, TSqlParserToken expressionToken,
            TSqlParserToken tokenToAlign)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(tokenToAlign);
            switch (_options.CaseExpressionAlignment)
            {
                case CaseExpressionAlignment.Tabbed:
                    alignmentSet.SetRelativeAlignment(whenOrElseToken, AlignmentType.LeftAligned);
                    alignmentSet.IndentByTab(_options);
                    break;
                case CaseExpressionAlignment.ToWhen:
                    alignmentSet.SetRelativeAlignment(whenOrElseToken, AlignmentType.LeftAligned);
                    break;
                case CaseExpressionAlignment.ToWhenExpression:
                    // Aligns under expressionToken rather than under the WHEN or ELSE keyword
                    // itself.
                    alignmentSet.SetRelativeAlignment(expressionToken, AlignmentType.LeftAligned);
                    break;
            }
        }
    }
}
