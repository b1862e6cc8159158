/*
 * Moves the start of a crypto mechanism fragment to the keyword that names its kind: ASYMMETRIC,
 * SYMMETRIC, CERTIFICATE or PASSWORD.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class CryptoMechanismFixUp : IFragmentFixUp<CryptoMechanism>
    {
        public void FixUp(CryptoMechanism fragment)
        {
            // Any other mechanism type has no case here and keeps its parsed range.
            switch (fragment.CryptoMechanismType)
            {
                case CryptoMechanismType.AsymmetricKey:
                    // Asymmetric and symmetric keys start at the first word of their two-word
                    // keyword, not at KEY.
                    FragmentHelpers.ShiftFragmentStartToToken(fragment, new[] { "ASYMMETRIC" });
                    break;
                case CryptoMechanismType.SymmetricKey:
                    FragmentHelpers.ShiftFragmentStartToToken(fragment, new[] { "SYMMETRIC" });
                    break;
                case CryptoMechanismType.Certificate:
                    FragmentHelpers.ShiftFragmentStartToToken(fragment, new[] { "CERTIFICATE" });
                    break;
                case CryptoMechanismType.Password:
                    FragmentHelpers.ShiftFragmentStartToToken(fragment, new[] { "PASSWORD" });
                    break;
            }
        }
    }
}
