/*
 * Adds a clause break to ALTER FULLTEXT CATALOG at the token that starts the action: the AS
 * keyword for AS DEFAULT, or the REBUILD or REORGANIZE identifier.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class AlterFullTextCatalogRuleProvider : IRuleProvider<AlterFullTextCatalogStatement>
    {
        private readonly AlignmentSets _alignments;

        public AlterFullTextCatalogRuleProvider(AlignmentSets alignments)
        {
            _alignments = alignments;
        }

        public void ProvideFor(AlterFullTextCatalogStatement fragment)
        {
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            // Any action value not matched below adds no break token to the rule.
            switch (fragment.Action)
            {
                case AlterFullTextCatalogAction.AsDefault:
                    // AS is found by token type. REBUILD and REORGANIZE are not matched by type;
                    // they are found as identifiers by their text, which is why two kinds of
                    // lookup are used.
                    breakRule.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.As));
                    break;
                case AlterFullTextCatalogAction.Rebuild:
                    breakRule.BreakOn(fragment.GetNonWhitespaceTokens().FirstIdentifierToken("REBUILD"));
                    break;
                case AlterFullTextCatalogAction.Reorganize:
                    breakRule.BreakOn(fragment.GetNonWhitespaceTokens().FirstIdentifierToken("REORGANIZE"));
                    break;
            }
        }
    }
}
