/*
 * Adds clause breaks for CREATE and ALTER SERVER ROLE statements. Each method applies the DDL
 * collapse setting to the statement's alignment set and creates one clause break rule. It then
 * points that rule at the keyword that opens the statement's optional clause.
 */
#region using

using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

#endregion

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterServerRoleRuleProvider
        : IRuleProvider<CreateServerRoleStatement>,
            IRuleProvider<AlterServerRoleStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public CreateAlterServerRoleRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(CreateServerRoleStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            if (fragment.Owner != null)
            {
                // Only the first non-comment token before the owner name is checked, and IfOfType
                // restricts the break to an AUTHORIZATION keyword.
                var ownerStart = fragment.Owner.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Authorization);
                clauseBreaker.BreakOn(ownerStart);
            }
        }

        public void ProvideFor(AlterServerRoleStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            // Equals alignment is requested for the whole ALTER statement rather than for its
            // action alone.
            _alignments.AddRuleForEquals(fragment, _options);

            if (fragment.Action != null)
            {
                // The break targets the WITH keyword directly before the action, filtered through
                // IfOfType as in the CREATE method. No break is added when the statement has no
                // action.
                var actionStart = fragment.Action.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.With);
                clauseBreaker.BreakOn(actionStart);
            }
        }
    }
}
