/*
 * Sets where a remote service binding option starts by calling the shared FixUpOptionFragmentStart
 * helper, with no conditions.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class RemoteServiceBindingOptionFixUp : IFragmentFixUp<RemoteServiceBindingOption>
    {
        public void FixUp(RemoteServiceBindingOption fragment)
        {
            fragment.FixUpOptionFragmentStart();
        }
    }
}
