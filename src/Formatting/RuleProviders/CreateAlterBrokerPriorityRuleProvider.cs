/*
 * Sets up layout rules for broker priority statements and their parameters. The statement handler
 * aligns clauses after the first token, collapses the statement for DDL and breaks before FOR.
 * When parameters exist, it breaks before SET and lays the parameters out as a parenthesised list
 * aligned to SET. Each parameter separately gets its own equals rule.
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
    internal class CreateAlterBrokerPriorityRuleProvider : IRuleProvider<BrokerPriorityStatement>,
        IRuleProvider<BrokerPriorityParameter>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateAlterBrokerPriorityRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(BrokerPriorityStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var lineBreakRule = alignmentSet.AddBreakRuleForClauses();

            var forToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.For);
            // FOR is taken as the first FOR anywhere in the statement and is always passed to
            // BreakOn, with no null check.
            lineBreakRule.BreakOn(forToken);

            // Statements with no parameters get no SET break and no list alignment.
            if (fragment.BrokerPriorityParameters.Any())
            {
                // SET is searched among only the tokens before the parameter list, so it is the
                // SET that opens that list; the same token anchors both the break and the list
                // alignment.
                var set = fragment.BrokerPriorityParameters.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.Set);
                lineBreakRule.BreakOn(set);
                _parenthesisedListRuleProvider.AlignListTo(fragment.BrokerPriorityParameters, set);
            }
        }

        public void ProvideFor(BrokerPriorityParameter fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
