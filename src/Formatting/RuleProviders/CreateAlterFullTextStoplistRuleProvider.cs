/*
 * Adds clause line breaks to CREATE and ALTER FULLTEXT STOPLIST statements. Each handler creates
 * or fetches the statement's alignment set and adds a clause break rule to it. On CREATE, breaks
 * go before the FROM source and the AUTHORIZATION owner. On ALTER, a break goes before the ADD or
 * DROP action.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterFullTextStoplistRuleProvider :
        IRuleProvider<CreateFullTextStopListStatement>,
            IRuleProvider<AlterFullTextStopListStatement>
    {
        private readonly AlignmentSets _alignments;

        public CreateAlterFullTextStoplistRuleProvider(AlignmentSets alignments)
        {
            _alignments = alignments;
        }

        public void ProvideFor(CreateFullTextStopListStatement fragment)
        {
            var clauseBreak = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            // FROM is searched for before the source name, because the name fragment itself does
            // not contain it.
            if (fragment.SourceStopListName != null)
            {
                var fromToken = fragment.SourceStopListName.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.From);
                clauseBreak.BreakOn(fromToken);
            }

            if (fragment.Owner != null)
            {
                // The break applies only if the first non-comment token before the owner is
                // AUTHORIZATION.
                var authorizationToken = fragment.Owner.GetNonWhitespaceTokensBeforeFragment().FirstNonComment()
                    .IfOfType(TSqlTokenType.Authorization);
                clauseBreak.BreakOn(authorizationToken);
            }
        }

        public void ProvideFor(AlterFullTextStopListStatement fragment)
        {
            var clauseBreak = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            // The first ADD or DROP token in the statement marks where the action clause begins.
            if (fragment.Action != null)
            {
                var clauseToken = fragment.GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.Add, TSqlTokenType.Drop);
                clauseBreak.BreakOn(clauseToken);
            }
        }
    }
}
