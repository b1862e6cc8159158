/*
 * Builds layout rules for CREATE SCHEMA statements that contain nested statements; a schema with
 * an empty statement list gets no rules at all. In that case the handler aligns clauses after the
 * first token, applies DDL collapsing and breaks the line before the first CREATE inside the
 * nested statement list.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateSchemaRuleProvider :
        IRuleProvider<CreateSchemaStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;

        public CreateSchemaRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(CreateSchemaStatement fragment)
        {
            // Without nested statements there is no inner CREATE to break on, so the whole block
            // is skipped.
            if (fragment.StatementList.Statements.Any())
            {
                _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
                alignmentSet.SetCollapseForDdl(_options);

                var clauseBreaker = alignmentSet.AddBreakRuleForClauses();
                // The search runs over StatementList rather than the whole fragment, so the
                // schema's own CREATE is passed over. In "CREATE SCHEMA s CREATE TABLE t (...)"
                // the break falls before the second CREATE.
                var createToken = fragment.StatementList.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Create);
                clauseBreaker.BreakOn(createToken);
            }
        }
    }
}
