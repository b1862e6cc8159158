/*
 * Lays out T-SQL IN predicates by picking the token that a value list or subquery's parentheses
 * should line up with. It then hands that token to shared parenthesis and list providers. The
 * constructor builds those providers from the IN-specific layout options. ProvideFor starts from
 * the enclosing WHEN clause or statement, may move the point to the tested expression or the
 * opening parenthesis, and puts a space on each side of NOT and IN.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class InPredicateRuleProvider : IRuleProvider<InPredicate>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public InPredicateRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            // The break types for the first value and for the later values come from the
            // IN-specific options, not the general list options.
            var firstItemAbove = _options.InValuesFirstItemBreakType;
            var subsequentAbove = _options.InValuesSubsequentListItemsBreakType;
            var listRuleProvider = new ListRuleProvider(
                _alignments,
                _options,
                firstItemAbove,
                subsequentAbove,
                null,
                null);

            // The same parenthesis provider is used directly for subqueries and inside the
            // parenthesised-list provider. ProvideFor reads its closing-parenthesis settings,
            // which come from the options passed here.
            _parenthesisRuleProvider =
                new ParenthesisRuleProvider(
                    _alignments,
                    _options,
                    null,
                    _options.SpacesAroundInPredicateContents,
                    _options.InValuesOpeningParenthesisBreakType,
                    _options.InValuesOpeningParenthesisAlignment);
            _parenthesisedListRuleProvider =
                new ParenthesisedListRuleProvider(_alignments,
                    _options, listRuleProvider,
                    _parenthesisRuleProvider);
        }

        public void ProvideFor(InPredicate fragment)
        {
            // The default align point is the first non-comment token of the closest WhenClause or
            // TSqlStatement on the fragment stack, such as WHEN inside a CASE.
            var parent = _alignments.FragmentStack.FirstParentOfType<WhenClause, TSqlStatement>();
            var alignPoint = parent.GetNonWhitespaceTokens().FirstNonComment();

            if (fragment.NotDefined)
            {
                var notToken = fragment.GetNonWhitespaceTokens().
                                        FirstTokenOfType(TSqlTokenType.Not);
                _alignments.GetOrCreateAlignmentSet(notToken).SetWhitespace(new BeforeAndAfter(true));
            }

            if (ShouldAlignToExpression(parent))
                alignPoint = fragment.Expression.GetNonWhitespaceTokens().FirstNonComment();

            // A subquery only gets its parentheses aligned. The early return means the IN keyword
            // rule and the value-list steps below run only for literal value lists.
            if (fragment.Subquery != null)
            {
                _parenthesisRuleProvider.AlignTo(fragment.Subquery.QueryExpression, alignPoint);
                return;
            }

            var firstValue = fragment.Values.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();
            var leftParen = firstValue.IfOfType(TSqlTokenType.LeftParenthesis);

            // If the closing parenthesis goes on its own line under the opening one, and the
            // opening parenthesis is not always chopped, the values align to the left parenthesis
            // so both brackets line up.
            if (_parenthesisRuleProvider.ClosingParenthesisAlignment == ClosingParenthesisAlignment.ToOpeningBracket &&
                _parenthesisRuleProvider.PlaceClosingParenthesisOnNewLine &&
                _parenthesisRuleProvider.OpeningParenthesisBreakType != BreakType.ChopAlways)
            {
                alignPoint = leftParen;
            }

            var inToken = fragment.Expression.GetNonWhitespaceTokensAfterFragment().
                                   FirstTokenOfType(TSqlTokenType.In);

            _alignments.GetOrCreateAlignmentSet(inToken).SetWhitespace(new BeforeAndAfter(true));
            _parenthesisedListRuleProvider.AlignListTo(fragment.Values, alignPoint);
        }

        private bool ShouldAlignToExpression(TSqlFragment parent)
        {
            // Inside a WHEN clause, Always keeps the WHEN-based point. IfTheresAnInputExpression
            // moves the point only for a simple CASE such as CASE x WHEN. Any other setting falls
            // through to the list-break check below.
            if (parent is WhenClause)
            {
                switch (_options.PlaceCaseFirstWhenOnNewLine)
                {
                    case CasePlaceFirstWhenOnNewLine.Always:
                        return false;
                    case CasePlaceFirstWhenOnNewLine.IfTheresAnInputExpression:
                        return _alignments.FragmentStack.FirstParentOfType<CaseExpression>() is
                            SimpleCaseExpression;
                }

            }

            // In all other cases, the point moves to the tested expression whenever first list
            // items are allowed to break at all.
            if (_options.FirstListItemBreakType != BreakType.Never)
                return true;

            return false;
        }
    }
}
