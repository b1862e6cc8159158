/*
 * Sets layout rules for an ADD SIGNATURE statement in four steps. Clauses are aligned after the
 * statement's first token. The statement's alignment set gets the DDL collapse setting and a
 * clause break rule placed at the first BY token. The Cryptos list is then aligned to that same BY
 * token. Both helper providers are built over the same AlignmentSets and options, so the rules
 * they add land in the sets this provider also edits.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Options;

namespace Format.Engine.Formatting.RuleProviders
{
    class AddSignatureRuleProvider : IRuleProvider<AddSignatureStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        /// <summary>
        /// The helper providers are created once here and reused by every ProvideFor call.
        /// </summary>
        public AddSignatureRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(AddSignatureStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);

            var signatureBreakRule = alignmentSet.AddBreakRuleForClauses();
            var byToken =
                fragment
                    .GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.By);
            signatureBreakRule.BreakOn(byToken);

            _listRuleProvider.AlignTo(fragment.Cryptos, byToken, true);
        }
    }
}
