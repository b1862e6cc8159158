/*
 * Lays out CREATE and ALTER WORKLOAD GROUP statements and their parameters. For the statement, it
 * sets DDL collapse and aligns clauses after the first token. It breaks before the WITH that
 * introduces the parameters and before the USING that names the pool, and aligns the parenthesised
 * parameter list to the leading keyword. Each parameter fragment separately gets an equals-sign
 * alignment rule.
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
    internal class CreateAlterWorkloadGroupRuleProvider : 
        IRuleProvider<WorkloadGroupStatement>,
        IRuleProvider<WorkloadGroupParameter>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;

        public CreateAlterWorkloadGroupRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            // A plain ParenthesisedListRuleProvider is constructed here, not one from a factory
            // method.
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(WorkloadGroupStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var breakRule = alignmentSet.AddBreakRuleForClauses();
            // Despite its name, withToken holds the first CREATE or ALTER token, which becomes the
            // anchor for the parameter list.
            var withToken = FragmentHelpers.GetNonWhitespaceTokens(fragment).FirstTokenOfType(TSqlTokenType.Create, TSqlTokenType.Alter);
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            if (fragment.WorkloadGroupParameters.Any())
            {
                // Searching only the tokens before the parameter list finds the WITH that
                // introduces it.
                var paramToken = FragmentHelpers.GetNonWhitespaceTokensBeforeFragment(fragment.WorkloadGroupParameters).FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(paramToken);
                _parenthesisedListRuleProvider.AlignListTo(fragment.WorkloadGroupParameters, withToken);
            }

            if (fragment.PoolName != null)
            {
                // USING is matched as an identifier token among the tokens that precede the pool
                // name, and only when a pool name is present.
                var usingToken = FragmentHelpers.GetNonWhitespaceTokensBeforeFragment(fragment.PoolName).FirstIdentifierToken("USING");
                breakRule.BreakOn(usingToken);
            }
        }

        /// <summary>
        /// Runs once for each parameter fragment and adds a rule that aligns its equals sign.
        /// </summary>
        public void ProvideFor(WorkloadGroupParameter fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
