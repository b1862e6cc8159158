/*
 * Sets where atomic block options start, and treats the isolation level option as a special case.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers;

namespace Format.Engine.FragmentFixUp
{
    internal class AtomicBlockOptionFixUp : IFragmentFixUp<AtomicBlockOption>
    {
        public void FixUp(AtomicBlockOption fragment)
        {
            // The isolation level option starts at its TRANSACTION token. Every other kind uses
            // the shared option-start helper.
            if(fragment.OptionKind == AtomicBlockOptionKind.IsolationLevel)
            {
                fragment.ShiftFragmentStartToToken(TSqlTokenType.Transaction);
            }
            else
            {
                fragment.FixUpOptionFragmentStart();
            }
        }
    }
}
