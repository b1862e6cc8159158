/*
 * Adjusts where a file declaration option ends, using the shared FixUpOptionFragmentEnd helper and
 * no other logic.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class FileDeclarationOptionFixUp : IFragmentFixUp<FileDeclarationOption>
    {
        public void FixUp(FileDeclarationOption fragment)
        {
            fragment.FixUpOptionFragmentEnd();
        }
    }
}
