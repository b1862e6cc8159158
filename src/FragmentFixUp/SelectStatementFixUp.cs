/*
 * Fixes token spans in a SELECT whose query is a QuerySpecification. If the last table reference
 * in FROM is a named table with a temporal clause, the clause's end is adjusted for the ALL and
 * CONTAINED IN forms. Then the table reference, query expression and statement are each widened so
 * their LastTokenIndex reaches the clause's end. Next, if there is a WHERE search condition, it is
 * walked depth first: graph MATCH predicate ends move to a right parenthesis, and larger end
 * indexes are pushed up through each parent node, then to the WHERE clause, query specification
 * and statement. Children are fixed before their parents compare indexes, so each growth travels
 * all the way to the top.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;

namespace Format.Engine.FragmentFixUp
{
    internal class SelectStatementFixUp : IFragmentFixUp<SelectStatement>
    {
        public void FixUp(SelectStatement fragment)
        {
            if (fragment.QueryExpression is QuerySpecification querySpecification)
            {
                // Only the last table reference is checked, and only a named table with a temporal
                // clause qualifies; with no FROM clause the null-conditional skips the block.
                if (querySpecification.FromClause?.TableReferences.LastOrDefault() is NamedTableReference namedTableReference && namedTableReference.TemporalClause is TemporalClause temporalClause)
                {
                    switch (temporalClause.TemporalClauseType)
                    {
                        case TemporalClauseType.TemporalAll:
                            // For the ALL form the existing span is kept and only its end moves,
                            // by a single token.
                            FragmentHelpers.ShiftFragmentEndForwardByOne(temporalClause);
                            break;
                        case TemporalClauseType.ContainedIn:
                            // The clause is given the table reference's token stream so that the
                            // token indexes set below point into the same stream.
                            temporalClause.ScriptTokenStream = namedTableReference.ScriptTokenStream;
                            // IN is looked for first among the table reference's own tokens, then
                            // among the tokens after it, and the first match is used.
                            TSqlParserToken inToken = namedTableReference.GetNonWhitespaceTokens().Concat(namedTableReference.GetNonWhitespaceTokensAfterFragment()).FirstTokenOfType(TSqlTokenType.In);

                            // The clause span is reset to the IN token, and its end is then moved
                            // forward twice.
                            FragmentHelpers.PopulateTokenInformationFromToken(temporalClause, inToken);
                            FragmentHelpers.ShiftFragmentEndForwardByOne(temporalClause);
                            FragmentHelpers.ShiftFragmentEndForwardByOne(temporalClause);
                            break;
                        default:
                            break;
                    }

                    // Each of the three ancestors is only ever widened, never shrunk, and each is
                    // checked on its own.
                    if (namedTableReference.LastTokenIndex < temporalClause.LastTokenIndex)
                    {
                        namedTableReference.LastTokenIndex = temporalClause.LastTokenIndex;
                    }
                    if (fragment.QueryExpression.LastTokenIndex < temporalClause.LastTokenIndex)
                    {
                        fragment.QueryExpression.LastTokenIndex = temporalClause.LastTokenIndex;
                    }
                    if (fragment.LastTokenIndex < temporalClause.LastTokenIndex)
                    {
                        fragment.LastTokenIndex = temporalClause.LastTokenIndex;
                    }
                }
                // Skipped when there is no WHERE clause or it has no search condition.
                if (querySpecification.WhereClause?.SearchCondition is BooleanExpression booleanExpression)
                {
                    FixAllGraphMatchPredicates(booleanExpression);
                    if (querySpecification.WhereClause.LastTokenIndex < booleanExpression.LastTokenIndex)
                    {
                        querySpecification.WhereClause.LastTokenIndex = booleanExpression.LastTokenIndex;
                    }
                    if (querySpecification.LastTokenIndex < booleanExpression.LastTokenIndex)
                    {
                        querySpecification.LastTokenIndex = booleanExpression.LastTokenIndex;
                    }
                    if (fragment.LastTokenIndex < booleanExpression.LastTokenIndex)
                    {
                        fragment.LastTokenIndex = booleanExpression.LastTokenIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Recurses through AND/OR, NOT and parenthesised nodes. Each child is fixed first, and
        /// then the parent's end is raised to the child's end if the child now reaches further; any
        /// other predicate type stops the recursion unchanged.
        /// </summary>
        private void FixAllGraphMatchPredicates(BooleanExpression expr)
        {
            if (expr is BooleanBinaryExpression booleanBinaryExpression)
            {
                FixAllGraphMatchPredicates(booleanBinaryExpression.FirstExpression);
                FixAllGraphMatchPredicates(booleanBinaryExpression.SecondExpression);
                // Only the second operand is compared, because it ends the expression. For
                // example, if the node ends at 40 and its right operand now ends at 42, the node's
                // end becomes 42.
                if (booleanBinaryExpression.LastTokenIndex < booleanBinaryExpression.SecondExpression.LastTokenIndex)
                {
                    booleanBinaryExpression.LastTokenIndex = booleanBinaryExpression.SecondExpression.LastTokenIndex;
                }
            }
            else if (expr is BooleanNotExpression booleanNotExpression)
            {
                FixAllGraphMatchPredicates(booleanNotExpression.Expression);
                if (booleanNotExpression.LastTokenIndex < booleanNotExpression.Expression.LastTokenIndex)
                {
                    booleanNotExpression.LastTokenIndex = booleanNotExpression.Expression.LastTokenIndex;
                }
            }
            else if (expr is BooleanParenthesisExpression booleanParenthesisExpression)
            {
                FixAllGraphMatchPredicates(booleanParenthesisExpression.Expression);
                if (booleanParenthesisExpression.LastTokenIndex < booleanParenthesisExpression.Expression.LastTokenIndex)
                {
                    booleanParenthesisExpression.LastTokenIndex = booleanParenthesisExpression.Expression.LastTokenIndex;
                }
            }
            else if (expr is GraphMatchPredicate graphMatchPredicate)
            {
                // The graph match predicate's end is moved to a right parenthesis token.
                FragmentHelpers.ShiftFragmentEndToToken(graphMatchPredicate, TSqlTokenType.RightParenthesis);
            }
        }
    }
}
