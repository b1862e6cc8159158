/*
 * Sets up whitespace, line-break and alignment rules for T-SQL boolean conditions: AND/OR chains,
 * parenthesised conditions, BETWEEN ranges and EXISTS tests. Each ProvideFor takes one parsed
 * fragment and records rules in the shared AlignmentSets, using its FragmentStack to see the
 * enclosing fragment, with every choice driven by LayoutOptions. For AND/OR, only the outermost
 * binary expression does any work: it flattens the whole nested chain so that all of its operators
 * share one break rule. Parenthesised conditions are handed to parenthesis providers picked by
 * context, and BETWEEN ranges are aligned against the enclosing search condition found by
 * GetSearchCondition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using JetBrains.Annotations;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class BooleanExpressionRuleProvider : IRuleProvider<BooleanParenthesisExpression>, IRuleProvider<BooleanBinaryExpression>,
        IRuleProvider<BooleanTernaryExpression>, IRuleProvider<ExistsPredicate>
    {
        private readonly AlignmentSets _alignments;
        /// <summary>
        /// Built once with suppressLineBreaks and reused for every parenthesised condition whose
        /// contents should not be broken.
        /// </summary>
        [NotNull] private readonly ParenthesisRuleProvider _noBreakingParenthesisRuleProvider;
        [NotNull] private readonly LayoutOptions _options;

        public BooleanExpressionRuleProvider(AlignmentSets alignments, [NotNull] LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _noBreakingParenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options, suppressLineBreaks: true);
        }

        public void ProvideFor(BooleanBinaryExpression fragment)
        {
            // Nested AND/OR nodes are skipped because the outermost node already visits the whole
            // chain through ChildExpressions; handling them again would register their operators a
            // second time.
            if (_alignments.FragmentStack.Parent is BooleanBinaryExpression)
                return;

            // Conditions with a graph MATCH pattern on either side get no rules here.
            if (fragment.FirstExpression is GraphMatchExpression ||
                fragment.FirstExpression is GraphMatchCompositeExpression ||
                fragment.SecondExpression is GraphMatchExpression ||
                fragment.SecondExpression is GraphMatchCompositeExpression)
                return;

            // The token just before the condition, such as WHERE or an opening parenthesis, is the
            // anchor that operators align to; under a CHECK constraint the CHECK keyword is used
            // instead.
            var firstBooleanOperator = fragment.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();
            if (_alignments.FragmentStack.Parent is CheckConstraintDefinition)
            {
                firstBooleanOperator = _alignments.FragmentStack.Parent.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Check);
            }
            // A single break rule for the whole chain; every AND/OR operator found below is
            // registered on it, and BooleanOperatorBreakType decides how it breaks.
            var booleanOperatorBreakRule = _alignments.GetOrCreateAlignmentSet(fragment)
                .AddBreakRule(_options.BooleanOperatorBreakType);

            // A vertically linked group that, when ShouldAlignExpressionTokens holds, collects the
            // first token of the right operand and of each child condition as alignment points.
            var nestedBooleanBreakRule = _alignments.GetOrCreateAlignmentSet(fragment)
                .AddVerticallyLinkedTokens();
            if (ShouldAlignExpressionTokens())
                nestedBooleanBreakRule.AddAlignmentPoint(fragment.SecondExpression.GetNonWhitespaceTokens().FirstNonComment());

            // Visiting in source order matters because ties are kept stable: for `a AND b OR c`,
            // parsed as OR(AND(a, b), c), the OR node, the AND node and `a` all start at `a` and
            // stay in that order, followed by `b` and `c`.
            foreach (var child in ChildExpressions(fragment).OrderBy(exp => exp.FirstTokenIndex))
            {
                if (child is BooleanBinaryExpression binaryExpression)
                {
                    // The operator of this node is the first AND or OR after its left operand, so
                    // an AND/OR inside the left operand is never picked.
                    var operatorToken = binaryExpression.FirstExpression
                        .GetNonWhitespaceTokensAfterFragment()
                        .FirstTokenOfType(TSqlTokenType.And, TSqlTokenType.Or);

                    _alignments.GetOrCreateAlignmentSet(operatorToken)
                        .SetWhitespace(_options.SpacesAroundComparisonOperators);

                    // Breaks go either on the operator itself or on the first token of the right
                    // operand, depending on PreferBreakBeforeConditionOperator, and that same
                    // token range is then aligned and registered on the shared break rule.
                    var operatorBreakToken = OptionHelpers.PreferBreakToken(_options.PreferBreakBeforeConditionOperator, operatorToken,
                        binaryExpression.SecondExpression.GetNonWhitespaceTokens().FirstNonComment());
                    AlignOperator(operatorBreakToken, firstBooleanOperator, binaryExpression.FirstExpression);
                    booleanOperatorBreakRule.BreakOn(operatorBreakToken);

                    _alignments.GetOrCreateAlignmentSet(binaryExpression.SecondExpression)
                        .SetWhitespace(0, false, false, true);
                }
                // Every child, whether an AND/OR node or a leaf condition, adds the first token of
                // its expression as an alignment point.
                if (ShouldAlignExpressionTokens())
                {
                    var expressionStart = child.GetNonWhitespaceTokens().FirstNonComment();
                    nestedBooleanBreakRule.AddAlignmentPoint(expressionStart);
                }
            }
        }

        /// <summary>
        /// Operands are aligned only when list items are vertically aligned, the first list item
        /// never breaks, and operators are aligned to the statement, either left or right.
        /// </summary>
        private bool ShouldAlignExpressionTokens()
        {
            return _options.VerticallyAlignListItems
                   && _options.FirstListItemBreakType == BreakType.Never
                   && (_options.BooleanOperatorAlignment == BooleanOperatorAlignment.ToStatement
                       || _options.BooleanOperatorAlignment == BooleanOperatorAlignment.RightAlignedToStatement);
        }

        /// <summary>
        /// Flattens depth first: an AND/OR node yields itself, then the results for its left and
        /// then its right subtree; any other condition, parenthesised ones included, yields only
        /// itself, so the walk stops at parentheses.
        /// </summary>
        private static IEnumerable<BooleanExpression> ChildExpressions(BooleanExpression node)
        {
            if (node is BooleanBinaryExpression expression)
            {
                yield return expression;
                foreach (var child in ChildExpressions(expression.FirstExpression)
                    .Union(ChildExpressions(expression.SecondExpression)))
                {
                    yield return child;
                }
            }
            else
            {
                yield return node;
            }
        }

        /// <summary>
        /// Positions an operator's break token range either against the clause token, in the
        /// statement-based modes, or against the left operand, in the list-based modes; any other
        /// alignment value adds nothing.
        /// </summary>
        private void AlignOperator(TokenRange tokenRange, TSqlParserToken clauseToken, TSqlFragment listExpression)
        {
            var set = _alignments.GetOrCreateAlignmentSet(tokenRange);

            switch (_options.BooleanOperatorAlignment)
            {
                case BooleanOperatorAlignment.ToStatement:
                    var isOpeningParenthesis = clauseToken.IsOfType(TSqlTokenType.LeftParenthesis);
                    // When the anchor is an opening parenthesis and list items are vertically
                    // aligned, operators go after the space inside the parenthesis if there is
                    // one, and are otherwise right aligned to it; any other anchor is left
                    // aligned.
                    var alignment = isOpeningParenthesis && _options.VerticallyAlignListItems
                        ? _options.SpacesAroundParenthesesContents.Before ? AlignmentType.LeftAlignedAfterSpace : AlignmentType.RightAligned
                        : AlignmentType.LeftAligned;
                    set.SetRelativeAlignment(clauseToken, alignment);
                    break;
                case BooleanOperatorAlignment.Tabbed:
                    set.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
                    set.IndentByTab(_options);
                    break;
                case BooleanOperatorAlignment.RightAlignedToStatement:
                    set.SetRelativeAlignment(clauseToken, AlignmentType.RightAligned);
                    break;
                case BooleanOperatorAlignment.AlignedToList:
                    // One column of offset, then right alignment to the start of the left operand.
                    set.AddOffset(1);
                    set.SetRelativeAlignment(listExpression, AlignmentType.RightAlignedToStart);
                    break;
                case BooleanOperatorAlignment.AsPartOfList:
                    set.SetRelativeAlignment(listExpression, AlignmentType.LeftAligned);
                    break;
            }
        }

        /// <summary>
        /// Picks the handling of a parenthesised condition by testing these cases in order: CHECK
        /// constraint parent, contents that are not AND/OR, a real opening parenthesis as the
        /// anchor, a WHEN clause parent or right-operand position, and otherwise the default.
        /// </summary>
        public void ProvideFor(BooleanParenthesisExpression fragment)
        {
            // Only the third case below requires this preceding token to be a left parenthesis.
            var openingParen = fragment.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();
            if (_alignments.FragmentStack.Parent is CheckConstraintDefinition)
            {
                // Inside a CHECK constraint the contents are left aligned to the anchor, indented
                // by a tab when IndentParenthesisedExpression is set, and break at their first
                // token as ParenthesisLayout prescribes.
                var expressionStart = fragment.Expression.GetNonWhitespaceTokens().FirstOrDefault();
                var set = _alignments.GetOrCreateAlignmentSet(fragment.Expression);
                set.SetRelativeAlignment(openingParen, AlignmentType.LeftAligned);
                if (_options.IndentParenthesisedExpression)
                    set.IndentByTab(_options);
                set.AddBreakRule(ParenthesisLayoutConverter.ContentsBreakType(_options.ParenthesisLayout))
                    .BreakOn(expressionStart);
            }
            else if (!(fragment.Expression is BooleanBinaryExpression))
            {
                // Contents that are not an AND/OR chain never get line breaks.
                _noBreakingParenthesisRuleProvider.AlignTo(fragment.Expression, openingParen);
            }
            else if (openingParen.TokenType == TSqlTokenType.LeftParenthesis)
            {
                AlignNestedExpression(fragment, openingParen);
            }
            else if (_alignments.FragmentStack.Parent is WhenClause || IsSecondExpression(fragment))
            {
                // Under a WHEN clause or as the right operand of AND/OR, the provider is built
                // without a parenthesis provider; the final case passes the shared no-break one.
                var parenthesisedExpressionProvider = new ParenthesisedExpressionRuleProvider(_alignments, _options);
                parenthesisedExpressionProvider.AlignTo(fragment.Expression, openingParen);
            }
            else
            {
                var parenthesisedExpressionProvider = new ParenthesisedExpressionRuleProvider(_alignments, _options, _noBreakingParenthesisRuleProvider);
                parenthesisedExpressionProvider.AlignTo(fragment.Expression, openingParen);
            }
        }

        private bool IsSecondExpression(BooleanParenthesisExpression fragment)
        {
            return _alignments.FragmentStack.Parent is BooleanBinaryExpression parent &&
                   parent.SecondExpression == fragment;
        }

        /// <summary>
        /// Builds a separate ParenthesisRuleProvider that may break lines, unlike the shared one
        /// held in the field.
        /// </summary>
        private void AlignNestedExpression(BooleanParenthesisExpression fragment, TSqlParserToken clauseToken)
        {
            var parenthesisProvider = new ParenthesisRuleProvider(_alignments, _options);
            var parenthesisedExpressionProvider = new ParenthesisedExpressionRuleProvider(_alignments, _options, parenthesisProvider);
            parenthesisedExpressionProvider.AlignTo(fragment.Expression, clauseToken);
        }

        public void ProvideFor(BooleanTernaryExpression fragment)
        {
            // For NOT BETWEEN, the first NOT token in the fragment gets whitespace on both sides.
            if (fragment.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween)
            {
                var rangeToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Not);
                _alignments.GetOrCreateAlignmentSet(rangeToken).SetWhitespace(new BeforeAndAfter(true));
            }

            // Despite its name, andToken holds the BETWEEN keyword: the first BETWEEN after the
            // tested expression.
            var andToken = fragment.FirstExpression.GetNonWhitespaceTokensAfterFragment().FirstTokenOfType(TSqlTokenType.Between);
            _alignments.GetOrCreateAlignmentSet(andToken).SetWhitespace(new BeforeAndAfter(true));

            var searchCondition = GetSearchCondition();
            var ternaryOperatorBreakRule = _alignments.GetOrCreateAlignmentSet(fragment)
                                                .AddBreakRule(_options.BooleanOperatorBreakType);

            if (_options.PreferBreakBeforeBetweenKeyword)
                ternaryOperatorBreakRule.BreakOn(andToken);

            // The range from BETWEEN to the last token of the upper bound is aligned as a single
            // unit, like an AND/OR operator, anchored at the keyword that comes before the
            // enclosing search condition.
            if (searchCondition != null)
            {
                var expression = searchCondition.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();
                var justTernary = new TokenRange(andToken, fragment.ThirdExpression.GetNonWhitespaceTokensReversed().FirstNonComment());
                AlignOperator(justTernary, expression, searchCondition);
            }

            // The AND that separates the lower and upper bounds is the first AND after the lower
            // bound.
            var operatorToken = fragment.SecondExpression.GetNonWhitespaceTokensAfterFragment().FirstTokenOfType(TSqlTokenType.And);
            if (_options.PreferBreakBeforeBetweenAndKeyword)
                ternaryOperatorBreakRule.BreakOn(operatorToken);

            var operatorSet = _alignments.GetOrCreateAlignmentSet(operatorToken);
            operatorSet.SetWhitespace(_options.SpacesAroundComparisonOperators);

            // The AND goes under BETWEEN, left or right aligned, or under the start of the lower
            // bound.
            switch (_options.BetweenAndAlignment)
            {
                case BetweenAndAlignment.ToBetween:
                    operatorSet.SetRelativeAlignment(andToken, AlignmentType.LeftAligned);
                    break;
                case BetweenAndAlignment.RightAlignedToBetween:
                    operatorSet.SetRelativeAlignment(andToken, AlignmentType.RightAligned);
                    break;
                case BetweenAndAlignment.ToBeginningExpression:
                    operatorSet.SetRelativeAlignment(fragment.SecondExpression, AlignmentType.LeftAligned);
                    break;
            }
            // The upper bound is always left aligned to the lower bound.
            _alignments.GetOrCreateAlignmentSet(fragment.ThirdExpression)
                .SetRelativeAlignment(fragment.SecondExpression, AlignmentType.LeftAligned);
        }

        /// <summary>
        /// Returns the condition of the nearest enclosing WHERE, join, searched WHEN, IF, IIF,
        /// CHECK, HAVING or MERGE; when none of these encloses the fragment it returns null and the
        /// BETWEEN range is not aligned to a clause.
        /// </summary>
        [CanBeNull]
        private BooleanExpression GetSearchCondition()
        {
            var parent = _alignments.FragmentStack.FirstParentOfType(
                typeof(WhereClause),
                typeof(QualifiedJoin),
                typeof(SearchedWhenClause),
                typeof(IfStatement),
                typeof(CheckConstraintDefinition),
                typeof(HavingClause),
                typeof(MergeSpecification),
                typeof(IIfCall)
            );

            if (parent is WhereClause where)
                return where.SearchCondition;

            if (parent is QualifiedJoin join)
                return join.SearchCondition;

            if (parent is SearchedWhenClause whenClause)
                return whenClause.WhenExpression;

            if (parent is IfStatement ifStatement)
                return ifStatement.Predicate;

            if (parent is IIfCall iif)
                return iif.Predicate;

            if (parent is CheckConstraintDefinition checkConstraint)
                return checkConstraint.CheckCondition;

            if (parent is HavingClause havingClause)
                return havingClause.SearchCondition;

            if (parent is MergeSpecification mergeSpecification)
                return mergeSpecification.SearchCondition;

            return null;
        }

        public void ProvideFor(ExistsPredicate fragment)
        {
            // Only the EXISTS keyword gets whitespace settings; the subquery is left to other
            // providers.
            var existsToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Exists);
            _alignments.GetOrCreateAlignmentSet(existsToken)
                .SetWhitespace(0, false, true, false);
        }
    }
}
