/*
 * Lays out RESTORE statements and their file, device, option and MOVE parts. The statement
 * provider creates a collapsible clause break rule. It breaks before FILE, FROM and WITH when the
 * matching list is non-empty, and aligns the file and option lists to the RESTORE token. The part
 * providers add equals alignment. MOVE options reuse the enclosing statement's "Clause" breaker to
 * break before TO, so the statement's alignment set must exist before any MOVE option is
 * processed.
 */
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
    internal class RestoreRuleProvider : IRuleProvider<RestoreStatement>,
        IRuleProvider<BackupRestoreFileInfo>, 
        IRuleProvider<DeviceInfo>,
        IRuleProvider<RestoreOption>,
        IRuleProvider<MoveRestoreOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public RestoreRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(RestoreStatement fragment)
        {
            var restoreOrRestoreHeaderToken = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Restore);
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);

            var breakRule = alignmentSet.AddBreakRuleForClauses();

            // Align on Files
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            // The FILE token is searched inside the Files list's own tokens, while FROM and WITH
            // are searched before their lists.
            if (fragment.Files.Any())
            {
                var fileToken = fragment.Files.GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.File);
                breakRule.BreakOn(fileToken);

                _listRuleProvider.AlignTo(fragment.Files, restoreOrRestoreHeaderToken);
            }

            // Devices get a break before FROM but no list alignment.
            if (fragment.Devices.Any())
            {
                var fromToken = fragment.Devices.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.From);
                breakRule.BreakOn(fromToken);
            }

            if (fragment.Options.Any())
            {
                var optionsWithToken = fragment.Options.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(optionsWithToken);
                // Options align to the same RESTORE token as the file list, so both lists share
                // one indent anchor.
                _listRuleProvider.AlignTo(fragment.Options, restoreOrRestoreHeaderToken);
            }
        }

        public void ProvideFor(BackupRestoreFileInfo fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(DeviceInfo fragment)
        {
            // Devices with DeviceType.None get no equals rule; any other device type gets one.
            if (fragment.DeviceType != DeviceType.None)
                _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(RestoreOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(MoveRestoreOption fragment)
        {
            // Looks up the first RestoreStatement on the fragment stack to reach the "Clause"
            // breaker that the statement provider added.
            var statementFragment = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(RestoreStatement));
            var breakRule = _alignments.GetAlignmentSet(statementFragment).GetBreakerWithName("Clause");

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var toToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.To);
            breakRule.BreakOn(toToken);
        }

    }
}
