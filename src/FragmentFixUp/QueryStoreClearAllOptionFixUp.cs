/*
 * Lengthens an ALTER DATABASE SET statement by two tokens when its first query store option has
 * CLEAR ALL set.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;

namespace Format.Engine.FragmentFixUp
{
    internal class QueryStoreClearAllOptionFixUp : IFragmentFixUp<AlterDatabaseSetStatement>
    {
        public void FixUp(AlterDatabaseSetStatement fragment)
        {
            DatabaseOption option = fragment.Options.FirstOrDefault(o => o is QueryStoreDatabaseOption);

            // Only the first query store option is checked; a statement without one is left
            // unchanged.
            if (option is not null && ((QueryStoreDatabaseOption)option).ClearAll)
            {
                fragment.ShiftFragmentEndForwardBy(2);
            }
        }
    }
}
