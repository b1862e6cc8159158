/*
 * Lays out the contents of a parenthesised SQL expression. It first lets a ParenthesisRuleProvider
 * place the brackets, then registers alignment, indentation and breaking for the contents in the
 * shared AlignmentSets. Each optional constructor argument that is left null falls back to the
 * matching LayoutOptions setting when the rules are built.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders.Common
{
	internal class ParenthesisedExpressionRuleProvider
    {
        private readonly AlignmentSets _alignments;
        private readonly bool? _indentParenthesisedExpression;
        private readonly LayoutOptions _options;
        private readonly BreakType? _parenthesisedExpressionBreakType;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public ParenthesisedExpressionRuleProvider(AlignmentSets alignments, LayoutOptions options, ParenthesisRuleProvider parenthesisRuleProvider = null, 
	        BreakType? parenthesisedExpressionBreakType = null, bool? indentParenthesisedExpression = null)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisedExpressionBreakType = parenthesisedExpressionBreakType;
            _indentParenthesisedExpression = indentParenthesisedExpression;
            _parenthesisRuleProvider = parenthesisRuleProvider ?? new ParenthesisRuleProvider(alignments, options);
        }

        public void AlignTo(TSqlFragment fragment, TSqlParserToken clauseToken)
        {
            // The parenthesis rules come first, because the choice of alignment target below reads
            // that provider's settings.
            _parenthesisRuleProvider.AlignTo(fragment, clauseToken);
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            // Sets an offset that, going by the name, takes effect when the contents are broken
            // onto new lines.
            alignmentSet.SetOffsetIfBroken();

            var firstToken = fragment.GetNonWhitespaceTokens().FirstOrDefault();
            var parenthesis = fragment.SurroundingParentheses().Start;

            // Contents align to the opening parenthesis or to the clause token, depending on where
            // the brackets themselves go.
            var tokenToAlignTo = ShouldAlignToOpeningParenthesis() ? parenthesis : clauseToken;

            alignmentSet.SetRelativeAlignment(tokenToAlignTo, AlignmentType.LeftAligned);

            if (_indentParenthesisedExpression ?? _options.IndentParenthesisedExpression)
                alignmentSet.IndentByTab(_options);

            // Count 0 goes with the name-less break rule, and the only break point is the first
            // token inside the brackets.
            alignmentSet.AddBreakRule(_parenthesisedExpressionBreakType ?? _options.ParenthesisLayout.ContentsBreakType(),
                    null, 0)
                .BreakOn(firstToken);
        }

        /// <summary>
        /// True when the opening parenthesis always chops. It is also true unless the closing
        /// parenthesis goes on a new line aligned to the clause, because the contents only follow
        /// the clause when the closing bracket does too.
        /// </summary>
        private bool ShouldAlignToOpeningParenthesis()
        {
            var closingParenthesisShouldBeAlignedToClause = _parenthesisRuleProvider.PlaceClosingParenthesisOnNewLine &&
                                                    _parenthesisRuleProvider.ClosingParenthesisAlignment ==
                                                    ClosingParenthesisAlignment.ToClause;
            return _parenthesisRuleProvider.OpeningParenthesisBreakType == BreakType.ChopAlways ||
                   !closingParenthesisShouldBeAlignedToClause;
        }
    }
}
