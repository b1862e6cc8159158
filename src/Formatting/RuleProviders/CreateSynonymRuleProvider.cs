/*
 * Adds a single line break before FOR in a CREATE SYNONYM statement. For example, "CREATE SYNONYM
 * s FOR db.dbo.t" moves "FOR db.dbo.t" onto its own line.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.RuleCollection;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateSynonymRuleProvider :
        IRuleProvider<Microsoft.SqlServer.TransactSql.ScriptDom.CreateSynonymStatement>
    {
        private readonly AlignmentSets _alignments;

        public CreateSynonymRuleProvider(AlignmentSets alignments)
        {
            _alignments = alignments;
        }

        public void ProvideFor(Microsoft.SqlServer.TransactSql.ScriptDom.CreateSynonymStatement fragment)
        {
            var clauseBreaker = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            // Only the first FOR token is used, and it is the one that introduces the target
            // object.
            var forToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType.For);
            clauseBreaker.BreakOn(forToken);
        }
    }
}
