/*
 * Lays out CREATE/ALTER APPLICATION ROLE statements. Clauses are aligned after the statement's
 * first token, the DDL collapse setting is applied, and a clause breaker breaks before WITH. Each
 * option gets an equals rule, and the option list is aligned to WITH.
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
    internal class CreateAlterApplicationRoleRuleProvider : IRuleProvider<ApplicationRoleStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterApplicationRoleRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(ApplicationRoleStatement fragment)
        {
            // Clause alignment runs before the statement's alignment set gets its collapse setting
            // and breaker.
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var alignments = _alignments.GetOrCreateAlignmentSet(fragment);

            alignments.SetCollapseForDdl(_options);
            var clauseBreaker = alignments.AddBreakRuleForClauses();
            var withToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
            clauseBreaker.BreakOn(withToken);

            // With no options, only the WITH break point is registered.
            if (fragment.ApplicationRoleOptions.Any())
            {
                foreach (var option in fragment.ApplicationRoleOptions)
                {
                    _alignments.AddRuleForEquals(option, _options);
                }

                // The list of name = value options is anchored to the WITH token, after each
                // option's equals rule has been added.
                _listRuleProvider.AlignTo(fragment.ApplicationRoleOptions, withToken, true);
            }
        }
    }
}
