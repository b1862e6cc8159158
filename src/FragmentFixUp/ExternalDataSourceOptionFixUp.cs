/*
 * Passes each external data source option to FixUpOptionFragmentStart to set where its range
 * begins.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class ExternalDataSourceOptionFixUp : IFragmentFixUp<ExternalDataSourceOption>
    {
        public void FixUp(ExternalDataSourceOption fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);
        }
    }
}
