/*
 * Moves a queue option's start through the shared FixUpOptionFragmentStart helper, with no checks
 * of its own.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class QueueOptionFixUp : IFragmentFixUp<QueueOption>
    {
        public void FixUp(QueueOption fragment)
        {
            fragment.FixUpOptionFragmentStart();
        }
    }
}
