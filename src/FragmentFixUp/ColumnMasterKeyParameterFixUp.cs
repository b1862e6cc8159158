/*
 * Passes each column master key parameter to FixUpOptionFragmentStart to set where its range
 * begins.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class ColumnMasterKeyParameterFixUp : IFragmentFixUp<ColumnMasterKeyParameter>
    {
        public void FixUp(ColumnMasterKeyParameter fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);
        }
    }
}
