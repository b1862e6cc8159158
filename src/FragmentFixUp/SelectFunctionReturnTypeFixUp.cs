/*
 * Starts a function's SELECT return type at the RETURN keyword, then moves its SELECT statement
 * inside its parentheses. When there is no SELECT statement, only the start is moved.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class SelectFunctionReturnTypeFixUp : IFragmentFixUp<SelectFunctionReturnType>
    {
        public void FixUp(SelectFunctionReturnType fragment)
        {
            fragment
                .ShiftFragmentStartToToken(TSqlTokenType.Return);

            SelectStatement selectStatement = fragment.SelectStatement;
            if (selectStatement is null)
            {
                return;
            }
            selectStatement.ShiftFragmentToInsideParentheses();
        }
    }
}
