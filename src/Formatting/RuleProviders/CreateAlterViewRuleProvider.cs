/*
 * Adds layout rules for CREATE VIEW, ALTER VIEW and CREATE OR ALTER VIEW. All three entry points
 * forward to one method that takes their shared ViewStatementBody base. That method aligns an
 * optional column list to the statement's first token. It adds breaks before AS, SELECT, a leading
 * WITH for CTEs or XML namespaces, the WITH before view options, and the WITH of WITH CHECK
 * OPTION. It also aligns the select statement's clauses to AS.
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
    internal class CreateAlterViewRuleProvider : 
        IRuleProvider<CreateViewStatement>,
        IRuleProvider<AlterViewStatement>,
        IRuleProvider<CreateOrAlterViewStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;

        public CreateAlterViewRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(alignments, options);
            _parenthesisedListRuleProvider = ParenthesisedListRuleProvider.ForCreateDefinitions(_alignments, options);
        }

        public void ProvideFor(CreateViewStatement fragment)
        {
            ProviderRulesForFragment(fragment);
        }

        public void ProvideFor(AlterViewStatement fragment)
        {
            ProviderRulesForFragment(fragment);
        }

        public void ProvideFor(CreateOrAlterViewStatement fragment)
        {
            ProviderRulesForFragment(fragment);
        }

        private void ProviderRulesForFragment(ViewStatementBody fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var breakRule = alignmentSet.AddBreakRuleForClauses();

            // The column list is aligned only when columns are declared. It is anchored to the
            // first non-comment token of the statement, which is its leading keyword.
            if (fragment.Columns.Any())
            {
                var firstTokenInDefinition = FragmentHelpers.GetNonWhitespaceTokens(fragment).FirstNonComment();
                _parenthesisedListRuleProvider.AlignListTo(fragment.Columns, firstTokenInDefinition);
            }
            // The same token list is reused for the AS and SELECT searches below.
            var whitespaceBeforeToken = FragmentHelpers.GetNonWhitespaceTokens(fragment);

            var asToken = whitespaceBeforeToken.FirstTokenOfType(TSqlTokenType.As);
            breakRule.BreakOn(asToken);

            // This is the first SELECT token found anywhere in the fragment.
            var firstStatementToken = whitespaceBeforeToken.FirstTokenOfType(TSqlTokenType.Select);
            breakRule.BreakOn(firstStatementToken);
            // When the query opens with a WITH clause for CTEs or XML namespaces, that WITH gets
            // its own break.
            if (fragment.SelectStatement.WithCtesAndXmlNamespaces != null)
            {
                var breakOnToken = FragmentHelpers.GetNonWhitespaceTokens(fragment.SelectStatement.WithCtesAndXmlNamespaces).FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(breakOnToken);
            }

            // The select statement's clauses are aligned relative to the AS keyword.
            _clauseAlignmentRuleProvider.AlignTo(fragment.SelectStatement, asToken);
            
            if (fragment.ViewOptions.Any())
            {
                // Searching only the tokens before the options list finds the WITH that introduces
                // the view options.
                var viewOptionsToken = FragmentHelpers.GetNonWhitespaceTokensBeforeFragment(fragment.ViewOptions)
                    .FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(viewOptionsToken);
            }

            if (fragment.WithCheckOption)
            {
                // A reversed scan finds the last WITH in the fragment, the one in the trailing
                // WITH CHECK OPTION. This avoids matching the WITH of the view options or of the
                // CTEs.
                var checkToken = FragmentHelpers.GetNonWhitespaceTokensReversed(fragment)
                    .FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(checkToken);
            }
        }
    }
}
