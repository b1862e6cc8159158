/*
 * Hands every ApplicationRoleOption fragment to the shared FixUpOptionFragmentStart helper, with
 * no other logic.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers;

namespace Format.Engine.FragmentFixUp
{
    internal class ApplicationRoleOptionFixUp : IFragmentFixUp<ApplicationRoleOption>
    {
        public void FixUp(ApplicationRoleOption fragment)
        {
            fragment.FixUpOptionFragmentStart();
        }
    }
}
