/*
 * Fixes where a resource pool parameter starts. AFFINITY parameters start at the AFFINITY keyword,
 * and every other kind goes through the shared FixUpOptionFragmentStart helper.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class ResourcePoolParameterFixUp : IFragmentFixUp<ResourcePoolParameter>
    {
        public void FixUp(ResourcePoolParameter fragment)
        {
            if (fragment.ParameterType == ResourcePoolParameterType.Affinity)
            {
                fragment.ShiftFragmentStartToToken("AFFINITY");
            }
            else
            {
                fragment.FixUpOptionFragmentStart();
            }
        }
    }
}
