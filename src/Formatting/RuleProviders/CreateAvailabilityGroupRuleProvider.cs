/*
 * Registers layout rules for CREATE AVAILABILITY GROUP statements and for their replicas and
 * replica options. The statement handler creates the statement's alignment set and adds a clause
 * break rule and an "Items" break rule. It then aligns the database list and the replica list
 * under the FOR token. The replica handler later finds that same statement on the fragment stack
 * and reuses its "Clause" breaker, so each replica's WITH breaks along with the statement's
 * clauses. The option handlers add equals-sign alignment for simple options and align the
 * PRIMARY_ROLE and SECONDARY_ROLE groups to their keyword.
 */
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAvailabilityGroupRuleProvider
        : IRuleProvider<CreateAvailabilityGroupStatement>,
            IRuleProvider<AvailabilityReplica>,
            IRuleProvider<AvailabilityReplicaOption>,
            IRuleProvider<PrimaryRoleReplicaOption>,
            IRuleProvider<SecondaryRoleReplicaOption>
    {
        /// <summary>
        /// Every helper provider below is built on this same instance, so the rules they add land
        /// in the same alignment sets.
        /// </summary>
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public CreateAvailabilityGroupRuleProvider (AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateAvailabilityGroupStatement fragment)
        {
            var set = _alignments.GetOrCreateAlignmentSet(fragment);
            set.SetCollapseForDdl(_options);

            // The returned breaker is kept so that later steps (FOR, REPLICA, WITH) register their
            // break points on this one clause rule.
            var clauseBreaker = set.AddBreakRuleForClauses();

            // Adds a second break rule on the same set, named "Items", whose break type comes from
            // the FirstListItemBreakType option.
            _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(_options.FirstListItemBreakType, "Items");

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // The FOR token is the first clause break point and the anchor that both the database
            // list and the replica list align to.
            var name = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.For);
            clauseBreaker.BreakOn(name);

            // When there are no databases, the REPLICA keyword is never registered as a break
            // point, and only the WITH break below applies.
            if (fragment.Databases.Any())
            {
                _listRuleProvider.AlignTo(fragment.Databases, name, true);

                if (fragment.Replicas.Any())
                {
                    var allNonWhitespaceTokensBeforeReplica =
                        fragment.Replicas.GetNonWhitespaceTokensBeforeFragment();
                    // Searches only the tokens before the replica list, so this finds the REPLICA
                    // identifier that follows the database list.
                    var replica = allNonWhitespaceTokensBeforeReplica.FirstIdentifierToken("REPLICA");

                    // FOR keyword might be the first token on a line due to chop always, but it needs to breaks consistently with the REPLICA_ON (below)
                    clauseBreaker.BreakOn(replica);
                }
            }

            if (fragment.Replicas.Any())
            {
                // Only the first WITH token among the replica tokens is registered here; the WITH
                // tokens of the other replicas are registered by ProvideFor(AvailabilityReplica).
                var firstReplicaWith = fragment.Replicas.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                clauseBreaker.BreakOn(firstReplicaWith);
                _listRuleProvider.AlignTo(fragment.Replicas, name, true);
            }
        }

        public void ProvideFor(AvailabilityReplica fragment)
        {
            var statement = _alignments.FragmentStack
                .FirstOfTypeOrThrow(typeof(AvailabilityGroupStatement));

            // GetAlignmentSet rather than GetOrCreate, so the statement's set must already exist;
            // the statement handler above creates it and adds the clause rule.
            var clauseBreaker = _alignments
                .GetAlignmentSet(statement)
                .GetBreakerWithName("Clause");

            if (fragment.Options.Any())
            {
                // Takes the WITH that comes just before this replica's option list; it serves both
                // as the break point and as the anchor for the parenthesised options.
                var token = fragment.Options.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.With);
                clauseBreaker.BreakOn(token);

                _parenthesisedListRuleProvider.AlignListTo(fragment.Options, token);
            }
        }

        public void ProvideFor(AvailabilityReplicaOption fragment)
        {
            // Simple replica options only get their equals signs aligned.
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(PrimaryRoleReplicaOption fragment)
        {
            // Both role handlers work the same way except for the keyword: they find the keyword,
            // take the parentheses around the option, and align the contents to it.
            var roleToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("PRIMARY_ROLE");

            var roleParens = fragment.ContainingParentheses();

            _parenthesisRuleProvider.AlignTo(roleParens.Start, roleParens.End, fragment, roleToken);
        }

        public void ProvideFor(SecondaryRoleReplicaOption fragment)
        {
            var roleToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("SECONDARY_ROLE");

            var roleParens = fragment.ContainingParentheses();

            _parenthesisRuleProvider.AlignTo(roleParens.Start, roleParens.End, fragment, roleToken);
        }
    }
}
