using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Interfaces;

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
