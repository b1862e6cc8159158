/*
 * Sets token positions for the options of endpoint statements. The statement-level FixUp first
 * handles listener IP options. It then walks each payload option and dispatches on its Kind to a
 * helper, which finds a keyword token in the whole statement and sets the option's token range
 * from it. Payload kinds outside the switch are left untouched. The EndpointProtocolOption
 * overload handles protocol options separately, through the shared option-start helper.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class AlterCreateEndpointStatementBaseFixUp
        : IFragmentFixUp<AlterCreateEndpointStatementBase>, IFragmentFixUp<EndpointProtocolOption>
    {
        public void FixUp(AlterCreateEndpointStatementBase fragment)
        {
            foreach (var option in fragment.ProtocolOptions)
            {
                var ipOption = option as ListenerIPEndpointProtocolOption;
                // An ALL listener address takes its token information from the first ALL token
                // found anywhere in the statement, not from a token near the option itself.
                if (ipOption != null && ipOption.IsAll == true)
                {
                    var allToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.All);
                    ipOption.PopulateTokenInformationFromToken(allToken);
                }
            }
            foreach (var option in fragment.PayloadOptions)
            {
                FixPayloadOption(fragment, option);
            }
        }

        private static void FixPayloadOption(TSqlFragment fragment, PayloadOption option)
        {
            // Each payload kind needs its own way of finding the end token, so dispatch happens
            // here rather than with one generic rule.
            switch (option.Kind)
            {
                case PayloadOptionKinds.Authentication:
                    FixAuthenticationOption(option as AuthenticationPayloadOption, fragment);
                    break;
                case PayloadOptionKinds.Encryption:
                    FixEncryptionOption(option as EncryptionPayloadOption, fragment);
                    break;
                case PayloadOptionKinds.Role:
                    FixRoleOption(fragment, option);
                    break;
                case PayloadOptionKinds.MessageForwarding:
                    FixMessageForwardingOption(fragment, option);
                    break;
                case PayloadOptionKinds.MessageForwardSize:
                    option.FixUpOptionFragmentStart();
                    break;
            }
        }

        private static void FixAuthenticationOption(
            AuthenticationPayloadOption option, TSqlFragment fragment)
        {
            var authOptionToken = fragment.GetNonWhitespaceTokens()
                .FirstIdentifierToken("AUTHENTICATION");

            // If TryCertificateFirst is set or there is no certificate, the range ends at the
            // first non-comment token after WINDOWS. Otherwise it ends at the certificate
            // fragment's last non-comment token.
            var lastTokenAlgorithm = option.TryCertificateFirst || option.Certificate == null
                ? fragment.GetNonWhitespaceTokensAfterToken("WINDOWS", false).FirstNonComment()
                : option.Certificate.GetNonWhitespaceTokensReversed().FirstNonComment();

            option.PopulateTokenInformationFromTokenRange(new TokenRange(authOptionToken, lastTokenAlgorithm));
        }

        private static void FixEncryptionOption(
            EncryptionPayloadOption option, TSqlFragment fragment)
        {
            var encOptionToken = fragment.GetNonWhitespaceTokens()
                .FirstIdentifierToken("ENCRYPTION");

            TSqlParserToken lastTokenAlgorithm;
            // The end token is chosen by position among the non-whitespace tokens after
            // ENCRYPTION. It is index 1 when no algorithm is given, 2 with one algorithm part and
            // 3 with two. ElementAtOrDefault gives null if there are fewer tokens.
            if (option.AlgorithmPartOne == EncryptionAlgorithmPreference.NotSpecified)
                lastTokenAlgorithm = fragment.GetNonWhitespaceTokensAfterToken(encOptionToken, false).ElementAtOrDefault(1);
            else if (option.AlgorithmPartTwo == EncryptionAlgorithmPreference.NotSpecified)
                lastTokenAlgorithm = fragment.GetNonWhitespaceTokensAfterToken(encOptionToken, false).ElementAtOrDefault(2);
            else
                lastTokenAlgorithm = fragment.GetNonWhitespaceTokensAfterToken(encOptionToken, false).ElementAtOrDefault(3);

            option.PopulateTokenInformationFromTokenRange(new TokenRange(encOptionToken, lastTokenAlgorithm));
        }

        /// <summary>
        /// ROLE and MESSAGE_FORWARDING both use the shared keyword-based helper and differ only in
        /// the keyword passed.
        /// </summary>
        private static void FixRoleOption(TSqlFragment fragment, PayloadOption option)
        {
            option.PopulateTokenInformationForOption(fragment, "ROLE");
        }

        private static void FixMessageForwardingOption(TSqlFragment fragment, PayloadOption option)
        {
            option.PopulateTokenInformationForOption(fragment, "MESSAGE_FORWARDING");
        }

        public void FixUp(EndpointProtocolOption fragment)
        {
            // Protocol options go through the same option-start helper that other option fragment
            // types use.
            fragment.FixUpOptionFragmentStart();
        }
    }
}
