/*
 * Sends each drop clustered constraint state option through FixUpOptionFragmentStart to set where
 * its range begins.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class DropClusteredConstraintStateOptionFixUp : IFragmentFixUp<DropClusteredConstraintStateOption>
    {
        public void FixUp(DropClusteredConstraintStateOption fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);
        }
    }
}
