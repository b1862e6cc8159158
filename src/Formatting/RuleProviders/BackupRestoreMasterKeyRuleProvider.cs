/*
 * Registers layout rules for the BACKUP and RESTORE forms of MASTER KEY and SERVICE MASTER KEY
 * statements. The handler for the shared base type aligns after the first token and adds equals
 * rules before the File and Password values. Each concrete handler adds clause breaks: backup
 * forms before TO and the ENCRYPTION keyword, restore forms before FROM and DECRYPTION.
 * RestoreMasterKeyStatement also sets DDL collapsing and handles its extra encryption password.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class BackupRestoreMasterKeyRuleProvider :
        IRuleProvider<BackupRestoreMasterKeyStatementBase>, // base for all four
        IRuleProvider<RestoreMasterKeyStatement>,
        IRuleProvider<BackupMasterKeyStatement>,
        IRuleProvider<BackupServiceMasterKeyStatement>,
        IRuleProvider<RestoreServiceMasterKeyStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;

        public BackupRestoreMasterKeyRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        /// <summary>
        /// Both equals tokens are found the same way: the first non-comment token before File or
        /// Password, passed through IfOfType(EqualsSign).
        /// </summary>
        public void ProvideFor(BackupRestoreMasterKeyStatementBase fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var keyEqualToken = fragment.File.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.EqualsSign);
            var passwordEqualToken = fragment.Password.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.EqualsSign);
            _alignments.AddRuleForEquals(keyEqualToken, _options);
            _alignments.AddRuleForEquals(passwordEqualToken, _options);
        }

        /// <summary>
        /// Starts from the common restore breaks, then sets DDL collapsing and adds another clause
        /// break rule. The ENCRYPTION identifier searched for before EncryptionPassword is broken
        /// on, and the token before that password, filtered to an equals sign, gets an equals rule.
        /// </summary>
        public void ProvideFor(RestoreMasterKeyStatement fragment)
        {
            ProvideForCommonRestore(fragment);
            var scopedAlignment = _alignments.GetOrCreateAlignmentSet(fragment);
            scopedAlignment.SetCollapseForDdl(_options);
            var breakRule = scopedAlignment.AddBreakRuleForClauses();
            var fileEqualToken = fragment.EncryptionPassword.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.EqualsSign);
            _alignments.AddRuleForEquals(fileEqualToken, _options);
            var encryptionToken = fragment.EncryptionPassword.GetNonWhitespaceTokensBeforeFragment().FirstIdentifierToken("ENCRYPTION");
            breakRule.BreakOn(encryptionToken);
        }

        public void ProvideFor(BackupMasterKeyStatement fragment)
        {
            ProvideForCommonBackup(fragment);
        }

        public void ProvideFor(BackupServiceMasterKeyStatement fragment)
        {
            ProvideForCommonBackup(fragment);
        }

        public void ProvideFor(RestoreServiceMasterKeyStatement fragment)
        {
            ProvideForCommonRestore(fragment);
        }

        /// <summary>
        /// Backup forms get a clause break before the TO found among the tokens preceding File, and
        /// another before the ENCRYPTION identifier preceding Password.
        /// </summary>
        private void ProvideForCommonBackup(BackupRestoreMasterKeyStatementBase fragment)
        {
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            var toKeyToken = fragment.File.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.To);
            breakRule.BreakOn(toKeyToken);
            var encryptionToken = fragment.Password.GetNonWhitespaceTokensBeforeFragment().FirstIdentifierToken("ENCRYPTION");
            breakRule.BreakOn(encryptionToken);
        }

        /// <summary>
        /// The restore counterpart of ProvideForCommonBackup: the break points are FROM before File
        /// and DECRYPTION before Password.
        /// </summary>
        private void ProvideForCommonRestore(BackupRestoreMasterKeyStatementBase fragment)
        {
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            var fromKeyToken = fragment.File.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.From);
            breakRule.BreakOn(fromKeyToken);
            var decryptionToken = fragment.Password.GetNonWhitespaceTokensBeforeFragment().FirstIdentifierToken("DECRYPTION");
            breakRule.BreakOn(decryptionToken);
        }
    }
}
