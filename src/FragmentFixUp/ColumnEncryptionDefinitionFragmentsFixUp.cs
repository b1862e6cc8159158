/*
 * Makes a column encryption definition start at the ENCRYPTED identifier found before it, then
 * fixes the end of each of its parameters.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class ColumnEncryptionDefinitionFragmentsFixUp :
        IFragmentFixUp<ColumnEncryptionDefinition>,
        IFragmentFixUp<ColumnEncryptionDefinitionParameter>
    {
        public void FixUp(ColumnEncryptionDefinition fragment)
        {
            var encryptedToken = FragmentHelpers.GetNonWhitespaceTokensBeforeFragment(fragment)
                .FirstIdentifierToken("ENCRYPTED");

            FragmentHelpers.ShiftFragmentStartToToken(fragment, encryptedToken);

            // Each parameter goes through the overload below straight after its parent
            // definition's start has moved.
            foreach (var parameter in fragment.Parameters)
            {
                FixUp(parameter);
            }
        }

        public void FixUp(ColumnEncryptionDefinitionParameter fragment)
        {
            FragmentHelpers.FixUpOptionFragmentEnd(fragment);
        }
    }
}
