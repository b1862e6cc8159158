/*
 * Lays out CREATE and ALTER CREDENTIAL statements. Both go through a common path: align clauses
 * after the first token, then, if IDENTITY or SECRET is present, break before WITH, align each
 * option's equals sign and align the options as a list to WITH. CREATE also, when a cryptographic
 * provider name is given, collapses the DDL and breaks before FOR.
 */
using System.Collections.Generic;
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
    internal class CreateAlterCredentialRuleProvider :
        IRuleProvider<CreateCredentialStatement>,
        IRuleProvider<AlterCredentialStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterCredentialRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(CreateCredentialStatement fragment)
        {
            // The common path may return early when there are no options, but the FOR clause below
            // is still handled because it runs afterwards.
            ProvideForCommon(fragment);

            if (fragment.CryptographicProviderName != null)
            {
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
                alignmentSet.SetCollapseForDdl(_options);

                BreakRule @break = alignmentSet.AddBreakRuleForClauses();
                // FOR is searched among the tokens before the provider name, which places the
                // break on the keyword that introduces it.
                TSqlParserToken forToken = fragment.CryptographicProviderName.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.For);
                @break.BreakOn(forToken);
            }
        }

        public void ProvideFor(AlterCredentialStatement fragment)
        {
            ProvideForCommon(fragment);
        }
        private void ProvideForCommon(CredentialStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            List<TSqlFragment> options = GetOptions(fragment);

            // With neither IDENTITY nor SECRET, only the clause alignment from the line above
            // applies.
            if (options.Any() == false)
            {
                return;
            }

            BreakRule @break = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            // WITH is located before the first option in text order, which relies on the sorted
            // list from the options builder.
            TSqlParserToken withToken = options.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.With);
            @break.BreakOn(withToken);

            foreach (TSqlFragment option in options)
            {
                _alignments.AddRuleForEquals(option, _options);
            }
            _listRuleProvider.AlignTo(options, withToken, true);
        }

        /// <summary>
        /// Wraps IDENTITY by its token type and SECRET by its text, each as a fragment starting at
        /// that keyword, then sorts them by start offset. With both present the list has two
        /// entries in source order; with one present it has one; with none it is empty.
        /// </summary>
        private static List<TSqlFragment> GetOptions(CredentialStatement fragment)
        {
            var tokenList = new List<TSqlFragment>();

            if (fragment.Identity != null)
            {
                TSqlFragment constructedFragmentForAlignment = fragment.Identity.AsFakeFragmentWithStart(TSqlTokenType.Identity);
                tokenList.Add(constructedFragmentForAlignment);
            }

            if (fragment.Secret != null)
            {
                TSqlFragment constructedFragmentForAlignment = fragment.Secret.AsFakeFragmentWithStart("SECRET");
                tokenList.Add(constructedFragmentForAlignment);
            }

            return tokenList.OrderBy(x => x.StartOffset).ToList();
        }
    }
}
