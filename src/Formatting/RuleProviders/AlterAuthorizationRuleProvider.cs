/*
 * Sets up line-break and alignment rules for ALTER AUTHORIZATION statements. For each statement it
 * gets or creates the statement's alignment set and applies the DDL collapse setting. It then adds
 * a clause break rule that breaks before the first ON keyword and the first TO keyword. Finally,
 * the shared clause aligner aligns the clauses that follow the statement's first token.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class AlterAuthorizationRuleProvider : IRuleProvider<AlterAuthorizationStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;

        public AlterAuthorizationRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            // The clause aligner is built once here and reused for every statement this provider
            // handles.
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(AlterAuthorizationStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var breakRule = alignmentSet.AddBreakRuleForClauses();

            breakRule.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.On));
            breakRule.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.To));

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
        }
    }
}
