/*
 * Passes certificate options to FixUpOptionFragmentStart and starts each file encryption source at
 * its FILE token.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class CertificateFragmentFixUp :
        IFragmentFixUp<CertificateOption>,
        IFragmentFixUp<FileEncryptionSource>
    {
        public void FixUp(CertificateOption fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);
        }

        public void FixUp(FileEncryptionSource fragment)
        {
            // The FILE token is matched by token type, not by text.
            FragmentHelpers.ShiftFragmentStartToToken(fragment, TSqlTokenType.File);
        }
    }
}
