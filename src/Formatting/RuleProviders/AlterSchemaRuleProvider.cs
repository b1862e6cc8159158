/*
 * Adds a clause break to ALTER SCHEMA at the TRANSFER identifier, so the transfer part starts its
 * own clause line.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class AlterSchemaRuleProvider : IRuleProvider<AlterSchemaStatement>
    {
        private readonly AlignmentSets _alignments;

        public AlterSchemaRuleProvider(AlignmentSets alignments)
        {
            _alignments = alignments;
        }

        public void ProvideFor(AlterSchemaStatement fragment)
        {
            // TRANSFER is matched as an identifier by its text, not by a keyword token type.
            var transferToken = fragment.GetNonWhitespaceTokens()
                .FirstIdentifierToken("TRANSFER");
            _alignments.GetOrCreateAlignmentSet(fragment)
                .AddBreakRuleForClauses()
                .BreakOn(transferToken);
        }
    }
}
