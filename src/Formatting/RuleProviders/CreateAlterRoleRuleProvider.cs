/*
 * Sets layout rules for CREATE ROLE and ALTER ROLE. Both handlers collapse the statement according
 * to the DDL options and add a clause break rule to its alignment set. CREATE then breaks at the
 * AUTHORIZATION keyword before the owner. ALTER adds an equals rule and breaks at the WITH keyword
 * before the action. In both cases the break token is the first non-comment token before the child
 * fragment, checked against the expected keyword type.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterRoleRuleProvider :
        IRuleProvider<CreateRoleStatement>,
        IRuleProvider<AlterRoleStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public CreateAlterRoleRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(CreateRoleStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);

            var clauseBreakRule = alignmentSet.AddBreakRuleForClauses();

            // A role created without an owner has no AUTHORIZATION clause, so only the collapse
            // and the clause break rule apply.
            if (fragment.Owner != null)
            {
                var authorizationClauseToken =
                    fragment.Owner.GetNonWhitespaceTokensBeforeFragment()
                            .FirstNonComment()
                            .IfOfType(TSqlTokenType.Authorization);
                clauseBreakRule.BreakOn(authorizationClauseToken);
            }
        }

        public void ProvideFor(AlterRoleStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreakRule = alignmentSet.AddBreakRuleForClauses();

            // The equals rule covers the whole statement and is added before the action check, so
            // it applies even when there is no action.
            _alignments.AddRuleForEquals(fragment, _options);
            if (fragment.Action != null)
            {
                var withToken = fragment.Action.GetNonWhitespaceTokensBeforeFragment()
                                        .FirstNonComment()
                                        .IfOfType(TSqlTokenType.With);
                clauseBreakRule.BreakOn(withToken);
            }
        }
    }
}
