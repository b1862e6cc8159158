/*
 * Breaks a CREATE RULE statement onto new lines before AS and before the start of the search
 * condition that follows it, so the condition begins on a line of its own.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.RuleCollection;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateRuleRuleProvider :
        IRuleProvider<Microsoft.SqlServer.TransactSql.ScriptDom.CreateRuleStatement>
    {
        private readonly AlignmentSets _alignments;

        public CreateRuleRuleProvider(AlignmentSets alignments)
        {
            _alignments = alignments;
        }

        public void ProvideFor(Microsoft.SqlServer.TransactSql.ScriptDom.CreateRuleStatement fragment)
        {
            var clauseBreaker = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            var asToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType.As);
            clauseBreaker.BreakOn(asToken);

            // Comments after AS are skipped, so the second break lands on the condition's first
            // real token; for "AS @v > 0" it falls before "@v".
            var searchConditionToken = fragment.GetNonWhitespaceTokensAfterToken(asToken, false).FirstNonComment();
            clauseBreaker.BreakOn(searchConditionToken);
        }
    }
}
