/*
 * Lays out CREATE and ALTER SEQUENCE. The statement handler aligns clauses after the first token
 * and collapses according to the DDL options. It then breaks at the first non-comment token of
 * every sequence option, so options such as START WITH or INCREMENT BY each get a break point.
 * Data type options get their own whitespace setting.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterSequenceRuleProvider :
        IRuleProvider<SequenceStatement>,
        IRuleProvider<DataTypeSequenceOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterSequenceRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(SequenceStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreakRule = alignmentSet.AddBreakRuleForClauses();

            // An empty option list leaves the break rule with no break points, while the collapse
            // and clause alignment still apply.
            foreach (var sequenceOption in fragment.SequenceOptions)
            {
                var optionStart = sequenceOption.GetNonWhitespaceTokens().FirstNonComment();
                clauseBreakRule.BreakOn(optionStart);
            }
        }

        public void ProvideFor(DataTypeSequenceOption fragment)
        {
            // Only the data type option gets this whitespace setting; the other sequence options
            // keep the defaults from their alignment sets.
            _alignments.GetOrCreateAlignmentSet(fragment)
                       .SetWhitespace(0, false, true, false);
        }
    }
}
