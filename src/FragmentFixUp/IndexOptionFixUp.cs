/*
 * Leaves the index option's start adjustment entirely to the shared FixUpOptionFragmentStart
 * helper.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class IndexOptionFixUp : IFragmentFixUp<IndexOption>
    {
        public void FixUp(IndexOption fragment)
        {
            fragment.FixUpOptionFragmentStart();
        }
    }
}
