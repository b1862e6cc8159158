/*
 * Registers layout rules for BACKUP DATABASE and BACKUP LOG statements and for their options. Both
 * statement handlers create a DDL-collapsing alignment set with a clause break rule and pass it to
 * ProviderCommonRules. ProviderCommonRules aligns after the first token and breaks before TO,
 * before each MIRROR and before WITH, aligning each device or option list to the keyword that
 * introduces it. Each BackupOption gets its own equals rule.
 */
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
    internal class BackupRuleProvider :
        IRuleProvider<BackupDatabaseStatement>,
        IRuleProvider<BackupTransactionLogStatement>,
        IRuleProvider<BackupOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public BackupRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(BackupDatabaseStatement fragment)
        {
            var scopedAlignment = _alignments.GetOrCreateAlignmentSet(fragment);
            scopedAlignment.SetCollapseForDdl(_options);
            var breakRule = scopedAlignment.AddBreakRuleForClauses();
            // Each file entry is broken on the first FILEGROUP or READ_WRITE_FILEGROUPS identifier
            // found among that entry's tokens.
            foreach (var file in fragment.Files)
            {
                breakRule.BreakOn(file.GetNonWhitespaceTokens().FirstIdentifierToken("FILEGROUP", "READ_WRITE_FILEGROUPS"));
            }
            ProviderCommonRules(fragment, breakRule);
        }

        public void ProvideFor(BackupTransactionLogStatement fragment)
        {
            var scopedAlignment = _alignments.GetOrCreateAlignmentSet(fragment);
            scopedAlignment.SetCollapseForDdl(_options);
            var breakRule = scopedAlignment.AddBreakRuleForClauses();
            ProviderCommonRules(fragment, breakRule);
        }

        private void ProviderCommonRules(BackupStatement fragment, BreakRule clauseBreaker)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var toToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.To);
            clauseBreaker.BreakOn(toToken);
            // The device list is aligned to toToken only when devices exist; the break on TO is
            // added either way.
            if (fragment.Devices.Any())
            {
                _listRuleProvider.AlignTo(fragment.Devices, toToken, true);
            }
            if (fragment.MirrorToClauses.Any())
            {
                // Each MIRROR clause gets its own break. Its devices align to the TO searched for
                // after that MIRROR token rather than to the statement's first TO, which
                // introduces the primary device list.
                foreach (var mirrorToClause in fragment.MirrorToClauses)
                {
                    var mirrorToken = mirrorToClause.GetNonWhitespaceTokensBeforeFragment().FirstIdentifierToken("MIRROR");
                    clauseBreaker.BreakOn(mirrorToken);
                    _listRuleProvider.AlignTo(mirrorToClause.Devices, fragment.GetNonWhitespaceTokensAfterToken(mirrorToken).FirstTokenOfType(TSqlTokenType.To), true);
                }
            }
            // WITH and the option list are handled only when options exist; equals rules inside
            // the options come from ProvideFor(BackupOption).
            if (fragment.Options.Any())
            {
                var withToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                clauseBreaker.BreakOn(withToken);
                _listRuleProvider.AlignTo(fragment.Options, withToken, true);
            }
        }

        public void ProvideFor(BackupOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
