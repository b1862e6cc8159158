/*
 * Lays out each common table expression of a statement that has a WITH clause. It takes the clause
 * token that StatementWithCtesAndXmlNamespacesRuleProvider resolves from the fragment stack and
 * aligns the CTE's column list to it. It then adds a ChopAlways break rule on the enclosing
 * statement's set, which breaks before the main clause and, depending on options, before the CTE
 * name and AS. AS is aligned according to CteAsAlignment, and the parenthesised query is laid out
 * last. Everything depends on the fragment stack holding the current statement, with the direct
 * parent at position 1.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CteRuleProvider : IRuleProvider<CommonTableExpression>
    {
        private readonly AlignmentSets _alignments;
        private readonly ParenthesisedListRuleProvider _cteColumnsParenthesisRuleProvider;
        private readonly ParenthesisedExpressionRuleProvider _cteQueryParenthesisedExpressionRuleProvider;
        private readonly LayoutOptions _options;

        public CteRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            // Column-list parentheses take their opening break and alignment from dedicated
            // CTE-column options. The list inside them uses the non-breaking list provider.
            var cteColumnsContentsParenthesis = new ParenthesisRuleProvider(
                _alignments,
                _options,
                openingParenthesisBreakType: _options.CteColumnsOpeningParenthesisBreakType,
                openingParenthesisAlignment: _options.CteColumnsOpeningParenthesisAlignment);

            _cteColumnsParenthesisRuleProvider = new ParenthesisedListRuleProvider(
                _alignments,
                _options,
                ListRuleProvider.NoBreaking(_alignments, _options),
                cteColumnsContentsParenthesis);

            // The query body's parenthesis layout and its contents break type both come from
            // CteContentsParenthesisLayout, so the two stay consistent. Indentation of the
            // contents is controlled separately by IndentCteContents.
            var cteQueryContentsParenthesisLayout = new ParenthesisRuleProvider(
                _alignments,
                _options,
                parenthesisLayout: _options.CteContentsParenthesisLayout);

            _cteQueryParenthesisedExpressionRuleProvider = new ParenthesisedExpressionRuleProvider(
                _alignments,
                _options,
                cteQueryContentsParenthesisLayout,
                ParenthesisLayoutConverter.ContentsBreakType(_options.CteContentsParenthesisLayout),
                _options.IndentCteContents);
        }

        public void ProvideFor(CommonTableExpression fragment)
        {
            var cteToken =
                StatementWithCtesAndXmlNamespacesRuleProvider.GetClauseToken(_alignments.FragmentStack);

            if (fragment.Columns.Any())
            {
                _cteColumnsParenthesisRuleProvider.AlignListTo(fragment.Columns, cteToken);
            }

            var asToken = fragment
                .GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.As);

            // The break rule goes on the nearest enclosing statement, because the main clause lies
            // outside the CTE fragment.
            var statement = _alignments.FragmentStack.FirstOfType<TSqlStatement>();
            var firstTokenOfStatementClause = GetParentSpecification()
                .GetNonWhitespaceTokens()
                .FirstNonComment();

            // The statement's first clause always breaks. For example, in WITH c AS (...) SELECT *
            // FROM c, SELECT starts a new line.
            var breakRule = _alignments.GetOrCreateAlignmentSet(statement).AddBreakRule(BreakType.ChopAlways);

            breakRule.BreakOn(firstTokenOfStatementClause);

            // With this option, the CTE name moves to its own line and is left-aligned to the WITH
            // clause token, indented by a tab if IndentCteName is set.
            if (_options.PreferBreakBeforeCteName)
            {
                breakRule.BreakOn(fragment.ExpressionName);
                AlignExpressionName(fragment.ExpressionName, cteToken);
            }

            if (_options.PreferBreakBeforeAsKeyword)
            {
                breakRule.BreakOn(asToken);
            }

            AlignAsToken(asToken, cteToken);

            // The query body anchors on AS when AS has been moved to its own line, and on the WITH
            // clause token otherwise.
            var expressionToken = _options.PreferBreakBeforeAsKeyword
                ? asToken
                : cteToken;

            _cteQueryParenthesisedExpressionRuleProvider.AlignTo(fragment.QueryExpression, expressionToken);
        }

        private void AlignExpressionName(TSqlFragment cteName, TSqlParserToken clauseToken)
        {
            var cteNameAlignmentSet = _alignments.GetOrCreateAlignmentSet(cteName);
            cteNameAlignmentSet.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);

            if (_options.IndentCteName)
            {
                cteNameAlignmentSet.IndentByTab(_options);
            }
        }

        private void AlignAsToken(TSqlParserToken asToken, TSqlParserToken clauseToken)
        {
            // The enclosing statement's leading WITH token, which is needed only for the
            // RightAlignedToStatement case below.
            var statementToken = _alignments.FragmentStack.FirstParentOfType<StatementWithCtesAndXmlNamespaces>()
                .GetNonWhitespaceTokens()
                .FirstNonComment()
                .IfOfType(TSqlTokenType.With);

            var cteAsAlignmentSet = _alignments.GetOrCreateAlignmentSet(asToken);
            // AS gets its whitespace setting whatever alignment is chosen afterwards.
            cteAsAlignmentSet.SetWhitespace(
                0,
                true,
                true);

            switch (_options.CteAsAlignment)
            {
                case ClauseAlignment.ToStatement:
                    cteAsAlignmentSet.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
                    break;

                case ClauseAlignment.RightAlignedToStatement:
                    cteAsAlignmentSet.SetRelativeAlignment(statementToken,
                        ClauseAlignment.RightAlignedToStatement.AsAlignmentType());
                    break;

                case ClauseAlignment.Tabbed:
                    cteAsAlignmentSet.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
                    cteAsAlignmentSet.IndentByTab(_options);
                    break;

                // AsPartOfList, and any value not listed, leaves AS with only the whitespace
                // setting and no relative alignment.
                case ClauseAlignment.AsPartOfList:
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the parent statement to the part that follows the CTE list, so its first token is
        /// the main keyword, such as SELECT or MERGE, rather than WITH. Other parents are returned
        /// unchanged.
        /// </summary>
        private TSqlFragment GetParentSpecification()
        {
            // the second fragment in the fragment stack is the parent fragment
            var parentFragment = _alignments.FragmentStack.ParentAtPosition(1);

            switch (parentFragment)
            {
                case SelectStatement select:
                    return select.QueryExpression;
                case MergeStatement merge:
                    return merge.MergeSpecification;
                case InsertStatement insert:
                    return insert.InsertSpecification;
                case UpdateStatement update:
                    return update.UpdateSpecification;
                case DeleteStatement delete:
                    return delete.DeleteSpecification;
                default:
                    return parentFragment;
            }
        }
    }
}
