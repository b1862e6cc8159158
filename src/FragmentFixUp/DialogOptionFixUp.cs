/*
 * Sends each dialog option fragment through FixUpOptionFragmentStart to set where its range
 * begins.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class DialogOptionFixUp : IFragmentFixUp<DialogOption>
    {
        public void FixUp(DialogOption fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);
        }
    }
}
