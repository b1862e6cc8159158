/*
 * Adjusts where a principal option starts through the shared FixUpOptionFragmentStart helper, and
 * does nothing else.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class PrincipalOptionFixUp : IFragmentFixUp<PrincipalOption>
    {
        public void FixUp(PrincipalOption fragment)
        {
            fragment.FixUpOptionFragmentStart();
        }
    }
}
