/*
 * Sets layout rules for a T-SQL REVOKE statement by finding the keyword that opens each optional
 * clause and registering it on one clause break rule. Each clause that is present can then start a
 * new line. The permission list and the principal list are both aligned relative to the REVOKE
 * token. Clauses absent from the parsed statement add no breaks.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class RevokeRuleProvider : IRuleProvider<RevokeStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public RevokeRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(RevokeStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            // The REVOKE keyword is found before any clause is handled and serves as the anchor
            // for both list alignments.
            var tokenBeforePermissions = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Revoke);

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            if (fragment.GrantOptionFor)
            {
                // With GRANT OPTION FOR, the break goes on the first non-comment token found after
                // the FOR keyword.
                var tokenBeforeGrantOption = fragment.GetNonWhitespaceTokensAfterToken(TSqlTokenType.For, false).FirstNonComment();
                clauseBreaker.BreakOn(tokenBeforeGrantOption);
            }

            if (fragment.Permissions.Any())
            {
                _listRuleProvider.AlignTo(fragment.Permissions, tokenBeforePermissions, true);
            }

            if (fragment.SecurityTargetObject != null)
            {
                // Searches only the target object's own tokens for ON, so the break lands on the
                // keyword that begins the ON clause.
                var tokenBeforeSecurityTarget = fragment.SecurityTargetObject.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.On);
                clauseBreaker.BreakOn(tokenBeforeSecurityTarget);
            }

            if (fragment.Principals.Any())
            {
                // Principals follow TO or FROM, so the preceding non-comment token is filtered to
                // those two types before it is used as a break point.
                var tokenBeforePrincipals = fragment.Principals.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.To, TSqlTokenType.From);
                clauseBreaker.BreakOn(tokenBeforePrincipals);

                _listRuleProvider.AlignTo(fragment.Principals, tokenBeforePermissions, true);
            }

            if (fragment.CascadeOption)
            {
                // Scans tokens from the end, so the CASCADE matched is the one nearest the end of
                // the statement.
                var tokenBeforeCascade = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.Cascade);
                clauseBreaker.BreakOn(tokenBeforeCascade);
            }

            if (fragment.AsClause != null)
            {
                // The AS clause is found the same way as TO/FROM above: the token before it is
                // filtered to the AS keyword.
                var tokenBeforeAs = fragment.AsClause.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.As);
                clauseBreaker.BreakOn(tokenBeforeAs);
            }
        }
    }
}
