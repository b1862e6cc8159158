/*
 * Registers layout rules for BACKUP CERTIFICATE statements. ProvideFor aligns the statement after
 * its first token and sets up a DDL-collapsing alignment set with a clause break rule. It adds an
 * equals rule before the certificate file. When any key options are present, it breaks before WITH
 * and aligns those options as a parenthesised list. FixupOptions supplies that list from the
 * statement's optional passwords and private key path.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class BackupCertificateRuleProvider : IRuleProvider<BackupCertificateStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public BackupCertificateRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(BackupCertificateStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var scopedAlignment = _alignments.GetOrCreateAlignmentSet(fragment);
            scopedAlignment.SetCollapseForDdl(_options);
            var breakRule = scopedAlignment.AddBreakRuleForClauses();
            // The first non-comment token before File is filtered through IfOfType(EqualsSign)
            // before it is handed to AddRuleForEquals.
            var equalToken = fragment.File.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.EqualsSign);
            _alignments.AddRuleForEquals(equalToken, _options);

            var options = FixupOptions(fragment);

            // WITH is searched for and broken on only when at least one option exists; with none,
            // neither the WITH break nor the list alignment is added.
            if (options.Any())
            {
                var withToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(withToken);
                _parenthesisedListRuleProvider.AlignListTo(options, withToken);
            }
        }

        /// <summary>
        /// Wraps each present value as a fake fragment starting at its keyword (ENCRYPTION,
        /// DECRYPTION or FILE), drops the null ones and sorts by FirstTokenIndex, so the list
        /// follows source order rather than this fixed order. For example, with only FILE and
        /// ENCRYPTION given, two fragments come back, whichever appears first in the source
        /// leading. Each fragment also gets its own equals rule.
        /// </summary>
        private List<TSqlFragment> FixupOptions(BackupCertificateStatement fragment)
        {
            var encryption = fragment.EncryptionPassword?.AsFakeFragmentWithStart("ENCRYPTION");
            var decryption = fragment.DecryptionPassword?.AsFakeFragmentWithStart("DECRYPTION");
            var privateKeyPath = fragment.PrivateKeyPath?.AsFakeFragmentWithStart(TSqlTokenType.File);
            var unordered = new List<TSqlFragment>() {encryption, decryption, privateKeyPath}.Where(x => x != null);
            var ordered = unordered.OrderBy(x => x.FirstTokenIndex).ToList();

            foreach (var x in ordered)
            {
                _alignments.AddRuleForEquals(x, _options);
            }

            return ordered;
        }
    }
}
