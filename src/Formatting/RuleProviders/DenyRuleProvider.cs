/*
 * Lays out DENY permission statements. Clause alignment after the first token runs first. The
 * statement's alignment set then gets the DDL collapse setting and a clause break rule.
 * Permissions are aligned as a list against DENY. Breaks are added before ON when a securable is
 * named, before TO, and before CASCADE and AS when those parts are present. Principals are aligned
 * as a list against TO.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class DenyRuleProvider : IRuleProvider<DenyStatement>
    {
        readonly AlignmentSets _alignments;
        readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        readonly ListRuleProvider _listRuleProvider;
        readonly LayoutOptions _options;

        public DenyRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider =
                ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }
        
        public void ProvideFor(DenyStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var breakRule = alignmentSet.AddBreakRuleForClauses();
            
            _listRuleProvider.AlignTo(
                fragment.Permissions, fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Deny));

            // ON appears only when a securable is named, as in DENY SELECT ON dbo.t TO u. DENY
            // CREATE TABLE TO u has no ON and gets no break there.
            if (fragment.SecurityTargetObject != null)
            {
                breakRule.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.On));
            }
            
            // The TO keyword is used twice: as the break position and as the anchor for aligning
            // the principal list.
            var toToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.To);
            
            breakRule.BreakOn(toToken);
            
            _listRuleProvider.AlignTo(fragment.Principals, toToken);

            // CascadeOption is true only for DENY ... CASCADE, the only case with a CASCADE
            // keyword to break on.
            if (fragment.CascadeOption)
            {
                breakRule.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Cascade));
            }
            
            // A non-null AsClause means the statement ends with AS and a grantor principal, which
            // starts its own line.
            if (fragment.AsClause != null)
            {
                breakRule.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.As));
            }
        }
    }
}
