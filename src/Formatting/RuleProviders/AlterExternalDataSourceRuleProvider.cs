/*
 * Sets layout rules for ALTER EXTERNAL DATA SOURCE. The statement gets a clause break at its SET
 * keyword, each option gets an equals-sign rule, and the option list is aligned under SET.
 * LOCATION is held outside the option collection, so it is wrapped as a fragment and merged with
 * the other options before the rules are added.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class AlterExternalDataSourceRuleProvider : IRuleProvider<AlterExternalDataSourceStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ListRuleProvider _listRuleProvider;

        public AlterExternalDataSourceRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }
        public void ProvideFor(AlterExternalDataSourceStatement fragment)
        {
            var setToken = fragment
                .GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Set);

            // The break before SET puts the option list on its own line. SET is the first SET
            // token among the statement's own non-whitespace tokens.
            _alignments.GetOrCreateAlignmentSet(fragment)
                .AddBreakRuleForClauses()
                .BreakOn(setToken);

            var options = GetOrderedOptions(fragment);
            foreach (var option in options)
            {
                _alignments.AddRuleForEquals(option, _options);
            }
            // All options, LOCATION included, are aligned as one list relative to SET.
            _listRuleProvider.AlignTo(options, setToken, true);
        }

        private static List<TSqlFragment> GetOrderedOptions(AlterExternalDataSourceStatement fragment)
        {
            var options = new List<TSqlFragment>();
            if (fragment.Location != null)
            {
                var optionNameFragment = fragment.Location.AsFakeFragmentWithStart("LOCATION");
                options.Add(optionNameFragment);
            }
            options.AddRange(fragment.ExternalDataSourceOptions.AsFragments());
            // Sorting by FirstTokenIndex keeps the written order. For example, if LOCATION is
            // written after two other options, it stays third rather than being placed first.
            return options.OrderBy(x => x.FirstTokenIndex).ToList();
        }
    }
}
