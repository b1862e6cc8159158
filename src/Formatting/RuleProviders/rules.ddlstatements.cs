/*
 * Sets up layout rules for the ALTER SERVER CONFIGURATION family of statements. Each statement
 * handler fetches or creates the statement's alignment set and marks it collapsible for DDL. It
 * then adds a clause break rule that breaks on the first SET token and aligns clauses after the
 * first token. All handlers but the buffer pool extension one also add equals-sign rules. The
 * buffer pool container option is handled on its own: it finds the enclosing buffer pool statement
 * on the fragment stack and reuses that statement's "Clause" breaker, so the statement must have
 * been processed before its option.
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
    internal class AlterServerConfigurationRuleProvider :
        IRuleProvider<AlterServerConfigurationStatement>,
        IRuleProvider<AlterServerConfigurationSetDiagnosticsLogStatement>,
        IRuleProvider<AlterServerConfigurationSetFailoverClusterPropertyStatement>,
        IRuleProvider<AlterServerConfigurationSetHadrClusterStatement>,
        IRuleProvider<AlterServerConfigurationSetBufferPoolExtensionStatement>,
        IRuleProvider<AlterServerConfigurationBufferPoolExtensionContainerOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public AlterServerConfigurationRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            // Built with SimpleWrap and Never break types, this list provider is used only for the
            // processor affinity ranges of the plain statement.
            _listRuleProvider = new ListRuleProvider(alignments, options, BreakType.SimpleWrap, BreakType.Never);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(alignments, options);
            // The DDL variant of clause alignment is shared by every handler in this class.
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(alignments, options);
        }

        public void ProvideFor(AlterServerConfigurationStatement fragment)
        {
            CommonClauseRules(fragment);

            // With no affinity ranges only the common clause rules apply; otherwise the ranges are
            // aligned to the ALTER keyword that opens the statement.
            if (fragment.ProcessAffinityRanges.Any())
            {
                var alterKeyword = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Alter);
                _listRuleProvider.AlignTo(fragment.ProcessAffinityRanges, alterKeyword, true);
            }
        }

        public void ProvideFor(AlterServerConfigurationSetDiagnosticsLogStatement fragment)
        {
            CommonClauseRules(fragment);
        }

        public void ProvideFor(AlterServerConfigurationSetFailoverClusterPropertyStatement fragment)
        {
            CommonClauseRules(fragment);
        }

        public void ProvideFor(AlterServerConfigurationSetHadrClusterStatement fragment)
        {
            CommonClauseRules(fragment);
        }
        
        /// <summary>
        /// Same steps as CommonClauseRules except that no statement-level equals rule is added;
        /// equals rules here come from the container option's suboptions instead.
        /// </summary>
        public void ProvideFor(AlterServerConfigurationSetBufferPoolExtensionStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();
            
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            CommonClauseBreaking(fragment, clauseBreaker);
        }

        private void CommonClauseRules(TSqlFragment fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();
            
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            CommonClauseBreaking(fragment, clauseBreaker);
            
            _alignments.AddRuleForEquals(fragment, _options);
        }

        private static void CommonClauseBreaking(TSqlFragment fragment, BreakRule clauseBreaker)
        {
            // The first SET in the statement is the clause break point, so in ALTER SERVER
            // CONFIGURATION SET ... the break falls before SET.
            var clauseToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Set); // SET
            clauseBreaker.BreakOn(clauseToken);
        }

        public void ProvideFor(AlterServerConfigurationBufferPoolExtensionContainerOption fragment)
        {
            // Without suboptions nothing is added, so the surrounding parenthesis gets neither a
            // break nor an alignment.
            if (fragment.Suboptions.Any())
            {
                foreach (var suboption in fragment.Suboptions)
                {
                    _alignments.AddRuleForEquals(suboption, _options);
                }
                
                // Break
                var openingParenthesis = fragment.ContainingParentheses().Start;
                // SET is searched among the tokens before this fragment because it precedes the
                // option within the enclosing statement.
                var alignmentSeed = fragment.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.Set); // SET
                // FirstOfTypeOrThrow makes this handler fail when the option is not nested inside
                // a buffer pool extension statement.
                var buildStatementAlignmentSet = _alignments.FragmentStack
                    .FirstOfTypeOrThrow(typeof(AlterServerConfigurationSetBufferPoolExtensionStatement));
                var clauseBreaker =
                    _alignments.GetAlignmentSet(buildStatementAlignmentSet).GetBreakerWithName("Clause");
                // Breaking on the opening parenthesis through the statement's own breaker puts it
                // under the same clause rule as SET.
                clauseBreaker.BreakOn(openingParenthesis);
                
                // Align
                _parenthesisedListRuleProvider.AlignListTo(fragment.Suboptions, alignmentSeed);
                _clauseAlignmentRuleProvider.AlignTo(openingParenthesis, alignmentSeed);
            }
        }
    }
}
