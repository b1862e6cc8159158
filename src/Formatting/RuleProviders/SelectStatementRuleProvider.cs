/*
 * Builds layout rules for T-SQL SELECT queries: the clause line breaks, the "Items" column that
 * list items line up in, the INTO and ON clauses, breaks in the select list and row filter, and
 * how scalar subqueries are placed and collapsed. Every rule lives in the shared AlignmentSets,
 * keyed by fragment or token, so a rule created by one ProvideFor overload is found by name from
 * another. For example, the SelectStatement overload creates the query's rules, and the
 * QuerySpecification overload later finds them on the same set. Subqueries align to a clause token
 * picked by walking the fragment stack, and SELECT @var assignments are handed to
 * VariableAssignmentRuleProvider.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal partial class SelectStatementRuleProvider : IRuleProvider<SelectStatement>, IRuleProvider<QuerySpecification>, IRuleProvider<ScalarSubquery>, IRuleProvider<SelectSetVariable>
    {
        private readonly AliasRuleProvider _aliasRuleProvider;
        /// <summary>
        /// Shared with every helper built in the constructor, so rules that the helpers add land in
        /// the same sets that this class reads back.
        /// </summary>
        private readonly AlignmentSets _alignments;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedExpressionRuleProvider _parenthesisedExpressionRuleProvider;
        /// <summary>
        /// Differs from _parenthesisedExpressionRuleProvider only in its parenthesis provider, and
        /// is used only for a subquery whose parent is a function call.
        /// </summary>
        private readonly ParenthesisedExpressionRuleProvider _subqueryParenthesisedExpressionRuleProvider;
        private readonly VariableAssignmentRuleProvider _variableAssignmentRuleProvider;

        public SelectStatementRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _aliasRuleProvider = new AliasRuleProvider(_alignments, _options);
            _parenthesisedExpressionRuleProvider = new ParenthesisedExpressionRuleProvider(_alignments, _options);
            // Puts the closing parenthesis under the opening bracket; only the function-call
            // subquery provider on the next line receives this.
            var parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options, closingParenthesisAlignment: ClosingParenthesisAlignment.ToOpeningBracket);
            _subqueryParenthesisedExpressionRuleProvider = new ParenthesisedExpressionRuleProvider(_alignments, _options, parenthesisRuleProvider);
            _variableAssignmentRuleProvider = new VariableAssignmentRuleProvider(_alignments, _options);
        }

        public void ProvideFor(SelectStatement fragment)
        {
            // INTO and ON are added to this same clause break rule further down, so they break the
            // way FROM or WHERE do.
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment.QueryExpression).AddBreakRuleForClauses();
            // Called before the INTO check returns, so the query's "Items" breaker and aligner
            // exist even for a statement without INTO.
            var alignedTokens = SetUpBreakerAndGetVerticalAligner(fragment.QueryExpression);

            if (fragment.Into == null)
                return;

            // Despite its name, this holds the query's first SELECT keyword, and INTO, its targets
            // and ON are all aligned relative to it.
            var fromToken = fragment.QueryExpression.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Select);
            var intoToken = fragment.Into.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Into);

            breakRule.BreakOn(intoToken);

            var clause = _alignments.GetOrCreateAlignmentSet(intoToken);
            // INTO is placed against SELECT using the configured clause alignment and then
            // indented as a clause.
            clause.SetRelativeAlignment(fromToken, _options.ClauseAlignment.AsAlignmentType());
            clause.IndentClause(_options);

            VerticallyLinkedTokensRule list;
            // With both options on, the INTO target joins the select list's own column. Otherwise
            // it gets a separate "Items" aligner on the statement's set, and ON is never added to
            // that one.
            if (_options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
                list = alignedTokens;
            else
                list = _alignments.GetOrCreateAlignmentSet(fragment).AddVerticallyLinkedTokens("Items", tabStop: true);

            list.AddAlignmentPoint(fragment.Into.GetNonWhitespaceTokens().FirstNonComment());
            _listRuleProvider.AlignTo(fragment.Into.ToList(), fromToken, true);

            if (fragment.On == null)
                return;

            // This is the ON that follows the INTO target. It breaks as a clause too, but it is
            // always left-aligned to SELECT rather than following ClauseAlignment.
            var onToken = fragment.On.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.On);
            breakRule.BreakOn(onToken);

            var onAlignment = _alignments.GetOrCreateAlignmentSet(fragment.On);
            onAlignment.SetRelativeAlignment(fromToken, AlignmentType.LeftAligned);
            if (_options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
                list.AddAlignmentPoint(fragment.On.GetNonWhitespaceTokens().FirstNonComment());
        }

        public void ProvideFor(QuerySpecification fragment)
        {
            // The select list is aligned relative to this token further down, and the row filter
            // range starts just after it.
            var selectToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Select);
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);

            VerticallyLinkedTokensRule alignedTokens;
            // The query of a SELECT statement already has its "Clause" breaker and "Items" rules
            // from ProvideFor(SelectStatement), where INTO and ON joined them. Any other query (a
            // subquery, a CTE body, INSERT ... SELECT, each side of a UNION) gets its own here,
            // because its clauses and row filter look them up on this set.
            if (_alignments.FragmentStack.Parent is SelectStatement)
            {
                alignedTokens = alignmentSet.GetVerticalAlignerWithName("Items");
                // Only a query that is a statement of its own collapses as DML; a subquery takes
                // the subquery option. A query behind CTEs is not collapsed, as the CTE list
                // always breaks before it.
                if (!QueryExpressionHasCte(fragment))
                    alignmentSet.SetCollapseForDml(_options);
            }
            else
            {
                alignmentSet.AddBreakRuleForClauses();
                alignedTokens = SetUpBreakerAndGetVerticalAligner(fragment);
            }

            // The first select item starts the "Items" column that the FROM, WHERE, GROUP BY and
            // ORDER BY items line up with, and the "Items" break rule sized by the select list
            // breaks before it.
            var firstItemToken = fragment.SelectElements.GetNonWhitespaceTokens().FirstNonComment();
            alignmentSet.GetBreakerWithName("Items").BreakOn(firstItemToken);
            alignedTokens.AddAlignmentPoint(firstItemToken);

            // In INSERT ... SELECT the query is a clause of the INSERT, so under the same two
            // options its first item also joins the column that the INSERT target starts.
            if (QueryExpressionIsSubclause() && _options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
                _alignments.GetAlignmentSet(_alignments.FragmentStack.FirstOfType<InsertSpecification>())
                           .GetVerticalAlignerWithName("Items")
                           .AddAlignmentPoint(firstItemToken);

            // Lines up the select elements against SELECT, then formats their aliases.
            _listRuleProvider.AlignTo(fragment.SelectElements, selectToken);
            _aliasRuleProvider.FormatAliases(fragment);

            if (HasRowFilter(fragment))
            {
                // ALL or DISTINCT and TOP have no fragment in common, so the filter runs from the
                // token after SELECT to the last token before the select list.
                var filterTokenRange = new TokenRange(
                    fragment.GetNonWhitespaceTokensAfterToken(selectToken).FirstNonComment(),
                    fragment.SelectElements.GetNonWhitespaceTokensBeforeFragment().FirstNonComment());
                // A fresh provider is created for each query that has a filter; it shares the same
                // alignments and options.
                var rowFilterRuleProvider = new RowFilterRuleProvider(_alignments, _options);
                rowFilterRuleProvider.AddLineBreaksForRowFilter(fragment, filterTokenRange);
            }
        }

        /// <summary>
        /// SELECT DISTINCT a and SELECT TOP 5 a give true; a plain SELECT a gives false.
        /// </summary>
        private static bool HasRowFilter(QuerySpecification fragment) => fragment.TopRowFilter != null || fragment.UniqueRowFilter != UniqueRowFilter.NotSpecified;

        /// <summary>
        /// The "Items" break rule is sized by the select list count; for example, SELECT a, b, c
        /// passes 3. Any other query expression, such as a UNION, passes 0. Both the breaker and
        /// the aligner are named "Items" on the same fragment's set.
        /// </summary>
        private VerticallyLinkedTokensRule SetUpBreakerAndGetVerticalAligner(QueryExpression fragment)
        {

            if (fragment is QuerySpecification query)
                _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(_options.FirstListItemBreakType, "Items", query.SelectElements.Count);
            else
                _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(_options.FirstListItemBreakType, "Items", 0);
            return _alignments.GetOrCreateAlignmentSet(fragment).AddVerticallyLinkedTokens("Items", tabStop: true);
        }

        /// <summary>
        /// Aligns the parenthesised query to the clause token found for it, then sets how the query
        /// collapses under the subquery option.
        /// </summary>
        public void ProvideFor(ScalarSubquery fragment)
        {
            var subqueryClauseToken = GetSubqueryClauseToken(fragment);

            // Only a subquery directly inside a function call takes the provider that aligns the
            // closing parenthesis to the opening one. The DECLARE, IN and default branches all
            // behave the same.
            if (_alignments.FragmentStack.Parent is DeclareVariableElement)
                _parenthesisedExpressionRuleProvider.AlignTo(fragment.QueryExpression, subqueryClauseToken);
            else if (_alignments.FragmentStack.Parent is FunctionCall)
                _subqueryParenthesisedExpressionRuleProvider.AlignTo(fragment.QueryExpression, subqueryClauseToken);
            else if (_alignments.FragmentStack.Parent is InPredicate)
                _parenthesisedExpressionRuleProvider.AlignTo(fragment.QueryExpression, subqueryClauseToken);
            else
                _parenthesisedExpressionRuleProvider.AlignTo(fragment.QueryExpression, subqueryClauseToken);

            TSqlFragment queryAlignment = fragment.QueryExpression;
            // For IF EXISTS (...), the collapse setting goes on a fragment built from the query
            // with an IF start instead of on the bare query.
            if (_alignments.FragmentStack.Parent is ExistsPredicate && _alignments.FragmentStack.FirstParentOfType<TSqlStatement>() is IfStatement)
                queryAlignment = queryAlignment.AsFakeFragmentWithStart(TSqlTokenType.If);

            _alignments.GetOrCreateAlignmentSet(queryAlignment).SetCollapseForSubquery(_options);
        }

        private TSqlParserToken GetSubqueryClauseToken(ScalarSubquery fragment)
        {
            var parent = _alignments.FragmentStack.Parent;
            if (parent is RowValue)
                return fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            if (_alignments.FragmentStack.Parent is FunctionCall)
                return _alignments.FragmentStack.Parent.GetNonWhitespaceTokens().FirstIdentifierToken();
            if (_alignments.FragmentStack.HasParentOfType<SelectSetVariable>())
                return _alignments.FragmentStack.FirstOfType<SelectStatement>().GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Select);
            if (parent is InPredicate)
                return parent.GetNonWhitespaceTokens().FirstNonComment();
            // The subquery sits one level below an IF, for example as its condition.
            if (_alignments.FragmentStack.ParentAtPosition(1) is IfStatement ifStatement)
            {
                // In ELSE IF, the inner IF is the outer IF's ElseStatement, so the subquery aligns
                // to the ELSE keyword rather than to the inner IF.
                if (_alignments.FragmentStack.ParentAtPosition(2) is IfStatement elseIfStatement && elseIfStatement.ElseStatement == ifStatement)
                    return elseIfStatement.ElseStatement.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Else);
                return ifStatement.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.If);
            }
            if (parent is ExistsPredicate)
            {
                // Finds the nearest parent that is either a WHERE clause or an IF statement, so
                // the variable may hold an IfStatement.
                var whereClause = _alignments.FragmentStack.FirstParentOfType<WhereClause, IfStatement>();
                if (whereClause != null)
                    return whereClause.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Where, TSqlTokenType.If);
                return parent.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Exists);
            }

            if (parent is BooleanExpression)
                return parent.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();
            return parent.GetNonWhitespaceTokens().FirstNonComment();
        }

        /// <summary>
        /// True only when this query is the top-level query of the nearest SELECT statement and at
        /// least one CTE precedes it. A WITH that declares only XML namespaces, with no CTE, gives
        /// false.
        /// </summary>
        private bool QueryExpressionHasCte(QuerySpecification clause)
        {
            var selectStatement = _alignments.FragmentStack.FirstOfType<SelectStatement>();
            return selectStatement != null && selectStatement.QueryExpression == clause && selectStatement.WithCtesAndXmlNamespaces != null
                   && selectStatement.WithCtesAndXmlNamespaces.CommonTableExpressions.Any();
        }

        /// <summary>
        /// True for the query in INSERT ... SELECT, which is treated as a clause of the INSERT.
        /// </summary>
        private bool QueryExpressionIsSubclause()
        {
            return _alignments.FragmentStack.Parent is SelectInsertSource;
        }

        public void ProvideFor(SelectSetVariable fragment)
        {
            var from = fragment.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Select);
            var variable = fragment.Variable.GetNonWhitespaceTokens().FirstNonComment();

            if (from == null)
                from = variable;

            _variableAssignmentRuleProvider.Align(fragment, from);
        }
    }
}
