/*
 * Sets layout rules for a T-SQL REVERT statement. Clauses align after the first keyword, and the
 * statement collapses according to the DDL options. When a cookie is present, its COOKIE = value
 * part gets equals alignment and a line break before the WITH that introduces it.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class RevertRuleProvider : IRuleProvider<RevertStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;

        public RevertRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            
            // Built once with DDL settings and reused for every statement this provider handles.
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(RevertStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);

            // A statement without a cookie adds no break point to this rule.
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            if (fragment.Cookie != null)
            {
                // The cookie is only an expression, so it is wrapped as a fragment starting at
                // COOKIE, letting the equals rule cover the whole COOKIE = value pair.
                var cookieFragment = fragment.Cookie.AsFakeFragmentWithStart("COOKIE");
                _alignments.AddRuleForEquals(cookieFragment, _options);

                // The token just before COOKIE is filtered by IfOfType for WITH, so the break
                // targets the keyword opening that clause.
                var tokenBeforeCookie = cookieFragment.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.With);
                clauseBreaker.BreakOn(tokenBeforeCookie);
            }
        }
    }
}
