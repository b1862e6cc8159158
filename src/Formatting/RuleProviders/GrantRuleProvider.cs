/*
 * Lays out a GRANT statement as a sequence of clauses. The statement may collapse according to the
 * DDL options, and its clauses are aligned after the GRANT keyword. One shared break rule is added
 * with a break point before each clause that is present: ON, TO, WITH and AS. The permission and
 * principal lists are each aligned to the GRANT token.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    using Common;

    internal class GrantRuleProvider : IRuleProvider<GrantStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public GrantRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(GrantStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);

            // A single clause break rule collects every clause break below, so the clauses break
            // together under that one rule.
            var breakClausesRule = alignmentSet.AddBreakRuleForClauses();

            var firstToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Grant);

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            if (fragment.Permissions.Any())
            {
                // Permissions such as SELECT, INSERT are listed straight after GRANT and line up
                // with it.
                _listRuleProvider.AlignTo(fragment.Permissions, firstToken, true);
            }

            if (fragment.SecurityTargetObject != null)
            {
                // The ON keyword is searched for inside the target object's own tokens, not before
                // them.
                var tokenBeforeTarget = fragment.SecurityTargetObject.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.On);
                breakClausesRule.BreakOn(tokenBeforeTarget);
            }

            if (fragment.Principals.Any())
            {
                // Only a TO token directly before the first principal is accepted as the break
                // point.
                var tokenBeforePrincipals = fragment.Principals.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.To);
                breakClausesRule.BreakOn(tokenBeforePrincipals);
                // Principals are aligned to GRANT as well, not to TO, so both lists share one
                // anchor.
                _listRuleProvider.AlignTo(fragment.Principals, firstToken, true);
            }

            if (fragment.WithGrantOption)
            {
                // With WITH GRANT OPTION, the break goes before the first WITH token found in the
                // statement.
                var firstTokenBeforeParenthesesScalarExpression = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                breakClausesRule.BreakOn(firstTokenBeforeParenthesesScalarExpression);
            }

            if (fragment.AsClause != null)
            {
                var tokenBeforAsClause = fragment.AsClause.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.As);
                breakClausesRule.BreakOn(tokenBeforAsClause);
            }
        }
    }
}
