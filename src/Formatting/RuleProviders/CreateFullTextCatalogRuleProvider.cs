/*
 * Adds a clause break rule to CREATE FULLTEXT CATALOG statements and registers break points only
 * for the optional clauses present: AS for a default catalog, ON for a file group, IN for a path,
 * and AUTHORIZATION for an owner.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.RuleCollection;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateFullTextCatalogRuleProvider : IRuleProvider<CreateFullTextCatalogStatement>
    {
        private readonly AlignmentSets _alignments;

        public CreateFullTextCatalogRuleProvider(AlignmentSets alignments)
        {
            _alignments = alignments;
        }

        public void ProvideFor(CreateFullTextCatalogStatement fragment)
        {
            // Unlike the other DDL providers in this folder, no DDL collapse is set here; only the
            // clause rule is added.
            var clauseBreaker = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            // Each keyword is searched across the whole statement and taken as the first token of
            // its type, so a break is added only when the matching property shows the clause
            // exists.
            if (fragment.IsDefault)
                clauseBreaker.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.As));
            if (fragment.FileGroup != null)
                clauseBreaker.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.On));
            if (fragment.Path != null)
                clauseBreaker.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.In));
            if (fragment.Owner != null)
                clauseBreaker.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Authorization));
        }
    }
}
