/*
 * Adds break and alignment rules for ALTER AVAILABILITY GROUP statements and their actions. The
 * statement handler creates a clause break rule and an "Items" rule, and breaks before the first
 * non-comment token after the group name. It also aligns any replicas to that same token. The
 * action handler looks up a breaker named "Clause" in the enclosing statement's alignment set with
 * GetAlignmentSet rather than GetOrCreate. It therefore relies on the statement having been
 * handled before its actions.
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
    internal class AlterAvailabilityGroupRuleProvider : IRuleProvider<AlterAvailabilityGroupStatement>,
        IRuleProvider<AlterAvailabilityGroupAction>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public AlterAvailabilityGroupRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            _listRuleProvider = new ListRuleProvider(_alignments, _options, BreakType.Never);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(AlterAvailabilityGroupStatement fragment)
        {
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            // A separate rule named "Items" is driven by the configured FirstListItemBreakType and
            // sits alongside the clause rule on the same alignment set.
            _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(_options.FirstListItemBreakType, "Items", 0);

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // This one token serves both as the clause break position and as the anchor the
            // replica list aligns to.
            var nameEndToken = fragment.Name.GetNonWhitespaceTokensAfterFragment().FirstNonComment();
            breakRule.BreakOn(nameEndToken);
            // With no replicas, no list rule is added.
            if (fragment.Replicas.Any())
            {
                _listRuleProvider.AlignTo(fragment.Replicas, nameEndToken, false);
            }
        }

        public void ProvideFor(AlterAvailabilityGroupAction fragment)
        {
            // The ...OrThrow lookup throws if no AlterAvailabilityGroupStatement is on the
            // fragment stack above this action.
            var statement = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(AlterAvailabilityGroupStatement));
            var breaker = _alignments.GetAlignmentSet(statement).GetBreakerWithName("Clause");

            var breakToken = fragment.GetNonWhitespaceTokens().FirstNonComment();
            breaker.BreakOn(breakToken);
        }
    }
}
