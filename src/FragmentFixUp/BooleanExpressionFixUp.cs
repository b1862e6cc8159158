using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    /// <summary>
    /// Widens a boolean binary expression so an EXISTS at its far left is part of its span.
    /// </summary>
    internal class BooleanExpressionFixUp : IFragmentFixUp<BooleanBinaryExpression>
    {
        public void FixUp(BooleanBinaryExpression fragment)
        {
            //To distinguish between "EXISTS (SELECT * FROM Table)" and "1 = (SELECT * FROM Table)" in contexts like CASE,
            //we consider the fragment start of a BooleanBinaryExpression with an ExistsPredicate expression to be the exists keyword.
            if (FirstExpressionIsExistsPredicate(fragment))
            {
                FragmentHelpers.ShiftFragmentStartToToken(fragment, TSqlTokenType.Exists);
            }
        }

        /// <summary>
        /// Walks down the left side of nested AND/OR chains, so "EXISTS (...) AND a = 1 AND b = 2"
        /// still counts as starting with EXISTS.
        /// </summary>
        private static bool FirstExpressionIsExistsPredicate(BooleanBinaryExpression fragment)
        {
            if (fragment.FirstExpression is BooleanBinaryExpression firstExpressionAsBoolean)
            {
                return FirstExpressionIsExistsPredicate(firstExpressionAsBoolean);
            }
            return fragment.FirstExpression is ExistsPredicate;
        }
    }
}
