/*
 * Sets the spacing around comparison and arithmetic operators. For the outermost arithmetic
 * expression of a chain, it adds places to wrap before each operator, with each continuation
 * left-aligned to the first operand. The operator range runs from the first non-comment token
 * after the first operand to the first non-comment token before the second operand. Nested
 * arithmetic expressions are detected through the shared fragment stack.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    class BinaryExpressionRuleProvider : IRuleProvider<BooleanComparisonExpression>, IRuleProvider<BinaryExpression>
    {
        readonly AlignmentSets _alignments;
        readonly LayoutOptions _options;

        public BinaryExpressionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(BooleanComparisonExpression fragment)
        {
            var firstToken = fragment.FirstExpression.GetNonWhitespaceTokensAfterFragment().FirstNonComment();
            var lastToken = fragment.SecondExpression.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();

            _alignments.GetOrCreateAlignmentSet(new TokenRange(firstToken, lastToken))
                .SetWhitespace(_options.SpacesAroundComparisonOperators);
        }

        public void ProvideFor(BinaryExpression fragment)
        {
            var firstToken = fragment.FirstExpression.GetNonWhitespaceTokensAfterFragment().FirstNonComment();
            var lastToken = fragment.SecondExpression.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();

            _alignments.GetOrCreateAlignmentSet(new TokenRange(firstToken, lastToken))
                .SetWhitespace(_options.SpacesAroundArithmeticOperators);

            // Only the outermost arithmetic expression goes past this point. Without this return,
            // each nested level would add its own wrap rule over the same operators.
            var parentFragment = _alignments.FragmentStack.Parent;
            if (parentFragment is BinaryExpression)
                return;

            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(BreakType.SimpleWrap);

            // ChildExpressions includes the fragment itself, and sorting by first token index
            // registers the breaks from left to right. Example: "a + b * c" parses as a + (b * c).
            // The outer expression starts at a and the inner one at b, so the break points are +
            // then *, and both are aligned to a.
            foreach (var exp in ChildExpressions(fragment).OrderBy(exp => exp.FirstTokenIndex))
            {
                var firstTokenAfter = exp.FirstExpression.GetNonWhitespaceTokensAfterFragment().FirstNonComment();
                breakRule.BreakOn(firstTokenAfter);
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(firstTokenAfter);
                alignmentSet.SetWhitespace(_options.SpacesAroundArithmeticOperators);
                alignmentSet.SetRelativeAlignment(fragment.FirstExpression, AlignmentType.LeftAligned);
            }
        }

        /// <summary>
        /// This walks the tree in pre-order and stops at any node that is not a BinaryExpression.
        /// Operators inside parentheses or function arguments are therefore not collected into the
        /// outer chain.
        /// </summary>
        static IEnumerable<BinaryExpression> ChildExpressions(ScalarExpression node)
        {
            if (node is BinaryExpression expression)
            {
                yield return expression;

                foreach (var child in ChildExpressions(expression.FirstExpression).Union(ChildExpressions(expression.SecondExpression)))
                {
                    yield return child;
                }
            }
        }
    }
}
