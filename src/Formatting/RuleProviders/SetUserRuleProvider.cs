/*
 * Adds layout rules for SET USER statements. After applying the DDL collapse setting, it creates a
 * clause-break rule and aligns the clauses after the first token. A break is then added before the
 * user name when one is given. Another break is added before WITH when the statement ends with
 * WITH NO_RESET.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    class SetUserRuleProvider : IRuleProvider<SetUserStatement>
    {
        readonly AlignmentSets _alignments;
        readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        readonly LayoutOptions _options;

        public SetUserRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(SetUserStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaks = alignmentSet.AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            if (fragment.UserName != null)
            {
                // The break goes on the first non-comment token of the user name, so it lands in
                // front of the name itself.
                var userToken = fragment.UserName
                    .GetNonWhitespaceTokens()
                    .FirstNonComment();
                clauseBreaks.BreakOn(userToken);
            }

            if (fragment.WithNoReset)
            {
                // The search runs over the tokens in reverse, so it finds the last WITH in the
                // statement, the one that introduces NO_RESET.
                var withToken = fragment
                    .GetNonWhitespaceTokensReversed()
                    .FirstTokenOfType(TSqlTokenType.With);
                clauseBreaks.BreakOn(withToken);
            }
        }
    }
}
