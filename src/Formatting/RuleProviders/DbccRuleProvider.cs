/*
 * Gives the first WITH keyword of a DBCC statement its own whitespace rule, when the statement has
 * one.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class DbccRuleProvider : IRuleProvider<DbccStatement>
    {
        readonly AlignmentSets _alignments;

        public DbccRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
        }
        public void ProvideFor(DbccStatement fragment)
        {
            var token = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
            // DBCC commands without options have no WITH, and the null check then skips the rule.
            if (token != null)
            {
                _alignments.GetOrCreateAlignmentSet(token).SetWhitespace(0, true, true, false);
            }
        }
    }
}
