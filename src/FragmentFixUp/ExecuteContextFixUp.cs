/*
 * Applies FixUpOptionFragmentStart to an EXECUTE AS context only when it names a principal. A
 * context without one keeps its parsed range.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class ExecuteContextFixUp : IFragmentFixUp<ExecuteContext>
    {
        public void FixUp(ExecuteContext fragment)
        {
            if (fragment.Principal != null)
            {
                FragmentHelpers.FixUpOptionFragmentStart(fragment);
            }
        }
    }
}
