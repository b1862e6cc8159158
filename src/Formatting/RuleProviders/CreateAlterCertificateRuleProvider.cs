/*
 * Adds layout rules for CREATE and ALTER CERTIFICATE statements and for a file encryption source.
 * Both statement handlers first align the clauses after the statement's first token. They then add
 * equals alignment for the password, private key path and ACTIVE FOR BEGIN_DIALOG options. CREATE
 * then branches on whether the certificate has a source: with a source it collapses the DDL,
 * breaks before FROM and lays out the private key option list; without one it breaks before
 * ENCRYPTION and before the WITH option list. ALTER always goes through the private key option
 * path. Every rule lands in the shared alignment sets, keyed by fragment.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterCertificateRuleProvider :
        IRuleProvider<CreateCertificateStatement>,
        IRuleProvider<AlterCertificateStatement>,
        IRuleProvider<FileEncryptionSource>
    {
        /// <summary>
        /// The constructor passes this same instance to the list, clause and parenthesised list
        /// helpers, so their rules and these end up in one store.
        /// </summary>
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateAlterCertificateRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateCertificateStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            ProvideForCommonCertificate(fragment);

            // A certificate source means the statement has a FROM clause, so the layout that suits
            // the existing-certificate form is used.
            if (fragment.CertificateSource != null)
            {
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
                alignmentSet.SetCollapseForDdl(_options);

                BreakRule @break = alignmentSet.AddBreakRuleForClauses();
                // FROM is found among the tokens that come before the source, so the break lands
                // on the keyword rather than on the source itself.
                TSqlParserToken fromToken = fragment.CertificateSource.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.From);
                @break.BreakOn(fromToken);

                ProvideForExistingCertificate(fragment);
            }
            else
            {
                ProvideForNewCertificate(fragment);
            }
        }

        public void ProvideFor(AlterCertificateStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            ProvideForCommonCertificate(fragment);
            ProvideForExistingCertificate(fragment);
        }

        /// <summary>
        /// Each present password or path is wrapped as a constructed fragment that starts at its
        /// leading keyword (DECRYPTION, ENCRYPTION or FILE). This lets the equals rule see the
        /// whole option, keyword included.
        /// </summary>
        private void ProvideForCommonCertificate(CertificateStatementBase fragment)
        {
            BreakRule @break = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            if (fragment.DecryptionPassword != null)
            {
                var constructedFragmentForAlignment = fragment.DecryptionPassword.AsFakeFragmentWithStart("DECRYPTION");
                _alignments.AddRuleForEquals(constructedFragmentForAlignment, _options);
            }

            if (fragment.EncryptionPassword != null)
            {
                var constructedFragmentForAlignment = fragment.EncryptionPassword.AsFakeFragmentWithStart("ENCRYPTION");
                _alignments.AddRuleForEquals(constructedFragmentForAlignment, _options);
            }

            if (fragment.PrivateKeyPath != null)
            {
                var constructedFragmentForAlignment = fragment.PrivateKeyPath.AsFakeFragmentWithStart(TSqlTokenType.File);
                _alignments.AddRuleForEquals(constructedFragmentForAlignment, _options);
            }

            // The reversed token search takes the last ACTIVE identifier and the last equals sign
            // of the whole statement.
            if (fragment.ActiveForBeginDialog != OptionState.NotSet)
            {
                TSqlParserToken activeToken = fragment.GetNonWhitespaceTokensReversed().FirstIdentifierToken("ACTIVE");
                @break.BreakOn(activeToken);

                TSqlParserToken equalsToken = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.EqualsSign);
                _alignments.AddRuleForEquals(equalsToken, _options);
            }
        }

        /// <summary>
        /// Builds the private key options in text order and returns without adding any rule when
        /// none are present.
        /// </summary>
        private void ProvideForExistingCertificate(CertificateStatementBase fragment)
        {
            BreakRule @break = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            var privatekeyOptions = GetPrivateKeyOptions(fragment);
            if (privatekeyOptions.Any() == false)
            {
                return;
            }

            // Because the list is sorted by offset, the tokens before it are the tokens before its
            // earliest option, and the first left parenthesis among them opens the option list.
            TSqlParserToken parenStartingToken = privatekeyOptions.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            @break.BreakOn(parenStartingToken);
            _parenthesisedListRuleProvider.AlignListTo(privatekeyOptions, parenStartingToken);
        }

        /// <summary>
        /// Breaks before ENCRYPTION BY PASSWORD and before the subject option list, aligning each
        /// option's equals sign and the list to its WITH.
        /// </summary>
        private void ProvideForNewCertificate(CreateCertificateStatement fragment)
        {
            BreakRule @break = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            if (fragment.EncryptionPassword != null)
            {
                TSqlParserToken encryptionToken = fragment.EncryptionPassword.GetNonWhitespaceTokensBeforeFragment().FirstIdentifierToken("ENCRYPTION");
                @break.BreakOn(encryptionToken);
            }

            // With no subject options, no WITH break or list alignment is added.
            if (fragment.CertificateOptions.Any())
            {
                foreach (CertificateOption option in fragment.CertificateOptions)
                {
                    _alignments.AddRuleForEquals(option, _options);
                }

                TSqlParserToken withToken = fragment.CertificateOptions.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.With);
                @break.BreakOn(withToken);
                _listRuleProvider.AlignTo(fragment.CertificateOptions, withToken, true);
            }
        }

        /// <summary>
        /// Called for the source fragment itself, so its equals sign joins the same alignment store
        /// as the statement's options.
        /// </summary>
        public void ProvideFor(FileEncryptionSource fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        /// <summary>
        /// Collects up to three constructed option fragments, then sorts them by start offset
        /// because the source text may order them differently from the fixed order used here. For
        /// example, a statement with FILE = before DECRYPTION BY PASSWORD = is built as
        /// [DECRYPTION, FILE] and returned as [FILE, DECRYPTION].
        /// </summary>
        private static List<TSqlFragment> GetPrivateKeyOptions(CertificateStatementBase fragment)
        {
            var tokenList = new List<TSqlFragment>();

            if (fragment.DecryptionPassword != null)
            {
                TSqlFragment constructedFragmentForAlignment = fragment.DecryptionPassword.AsFakeFragmentWithStart("DECRYPTION");
                tokenList.Add(constructedFragmentForAlignment);
            }

            if (fragment.EncryptionPassword != null)
            {
                TSqlFragment constructedFragmentForAlignment = fragment.EncryptionPassword.AsFakeFragmentWithStart("ENCRYPTION");
                tokenList.Add(constructedFragmentForAlignment);
            }

            if (fragment.PrivateKeyPath != null)
            {
                TSqlFragment constructedFragmentForAlignment = fragment.PrivateKeyPath.AsFakeFragmentWithStart(TSqlTokenType.File);
                tokenList.Add(constructedFragmentForAlignment);
            }

            return tokenList.OrderBy(x => x.StartOffset).ToList();
        }
    }
}
