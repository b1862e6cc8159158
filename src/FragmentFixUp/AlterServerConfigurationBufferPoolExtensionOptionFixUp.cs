/*
 * Hands every AlterServerConfigurationBufferPoolExtensionOption fragment to the shared
 * FixUpOptionFragmentStart helper, with no logic of its own.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class AlterServerConfigurationBufferPoolExtensionOptionFixUp : IFragmentFixUp<AlterServerConfigurationBufferPoolExtensionOption>
    {
        public void FixUp(AlterServerConfigurationBufferPoolExtensionOption fragment)
        {
            fragment.FixUpOptionFragmentStart();
        }
    }
}
