/*
 * Sets layout rules for remote service binding statements and their options. The base-type handler
 * applies DDL collapse, aligns clauses after the first token, breaks before WITH and aligns the
 * options to WITH as a list that does not break. The CREATE handler adds clause breaks before
 * AUTHORIZATION when it is present and before TO. Each option gets an equals-alignment rule.
 */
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
    internal class CreateAlterRemoteServiceRuleProvider :
        IRuleProvider<CreateRemoteServiceBindingStatement>,
        IRuleProvider<RemoteServiceBindingStatementBase>,
        IRuleProvider<RemoteServiceBindingOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterRemoteServiceRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            // NoBreaking keeps the options on their line while still aligning them to WITH.
            _listRuleProvider = ListRuleProvider.NoBreaking(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(RemoteServiceBindingStatementBase fragment)
        {
            var currentFragmentAlignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            currentFragmentAlignmentSet.SetCollapseForDdl(_options);
            var breakRuleForClauses = currentFragmentAlignmentSet.AddBreakRuleForClauses();

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            // WITH is the first one found anywhere in the statement's tokens.
            var withToken = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.With);
            breakRuleForClauses.BreakOn(withToken);
            _listRuleProvider.AlignTo(fragment.Options, withToken, true);
        }

        public void ProvideFor(CreateRemoteServiceBindingStatement fragment)
        {
            var breakRuleForClauses = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            var authorizationToken = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Authorization);
            // AUTHORIZATION is optional in CREATE REMOTE SERVICE BINDING, so the break is added
            // only when the token is found.
            if (authorizationToken != null)
            {
                breakRuleForClauses.BreakOn(authorizationToken);
            }

            // TO is searched only among the tokens before the service name, which ties it to the
            // TO SERVICE clause.
            var toToken = fragment.Service.GetNonWhitespaceTokensBeforeFragment()
                .FirstTokenOfType(TSqlTokenType.To);
            breakRuleForClauses.BreakOn(toToken);
        }

        public void ProvideFor(RemoteServiceBindingOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
