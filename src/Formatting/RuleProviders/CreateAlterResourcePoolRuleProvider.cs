/*
 * Sets layout rules for resource pool statements and their parameters. The statement handler
 * collapses the statement according to the DDL options and adds a clause break rule. It then
 * aligns the clauses after the first token. When there are parameters, it also breaks at the WITH
 * keyword and aligns the parameter list to that keyword. The parameter handler adds an equals
 * rule. For an AFFINITY parameter that has ranges, it also aligns the ranges to the AFFINITY
 * identifier. The two helper providers are built once in the constructor and reused by every call.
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
    internal class CreateAlterResourcePoolRuleProvider :
        IRuleProvider<ResourcePoolStatement>,
        IRuleProvider<ResourcePoolParameter>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateAlterResourcePoolRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            // The helpers get the same alignment sets and options as this class, so their rules
            // land in the sets that the handlers below read.
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(ResourcePoolStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);

            var clauseBreakRule = alignmentSet.AddBreakRuleForClauses();

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // Without parameters there is no WITH clause to look for, so no break or list
            // alignment is added.
            if (fragment.ResourcePoolParameters.Any())
            {
                var withToken = fragment.GetNonWhitespaceTokens()
                                        .FirstTokenOfType(TSqlTokenType.With);
                clauseBreakRule.BreakOn(withToken);
                _parenthesisedListRuleProvider.AlignListTo(fragment.ResourcePoolParameters, withToken);
            }
        }

        public void ProvideFor(ResourcePoolParameter fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
            // Only AFFINITY parameters carry an affinity specification, and the Any check stops an
            // empty range list from being aligned.
            if (fragment.ParameterType == ResourcePoolParameterType.Affinity &&
                fragment.AffinitySpecification.PoolAffinityRanges.Any())
            {
                // A fresh list provider is made for each affinity parameter, passing
                // BreakType.Never so the ranges are aligned to AFFINITY without the list breaking.
                var listRuleProvider = new ListRuleProvider(_alignments, _options, null, BreakType.Never);
                var affinityClauseToken = fragment.GetNonWhitespaceTokens()
                                                  .FirstIdentifierToken("AFFINITY");
                listRuleProvider.AlignTo(fragment.AffinitySpecification.PoolAffinityRanges, affinityClauseToken, true);
            }
        }
    }
}
