/*
 * Moves the start of every EXISTS predicate to its EXISTS token, matched by token type.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class ExistsPredicateFixUp : IFragmentFixUp<ExistsPredicate>
    {
        public void FixUp(ExistsPredicate fragment)
        {
            FragmentHelpers.ShiftFragmentStartToToken(fragment, TSqlTokenType.Exists);
        }
    }
}
