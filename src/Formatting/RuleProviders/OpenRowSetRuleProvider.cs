/*
 * Sets layout rules for OPENROWSET table references, in both the provider form and the BULK form.
 * Each public ProvideFor gathers the argument fragments that are present and sorts them into
 * source order. It then hands them to ProvideCommonRules, which adds the clause alignment, the
 * line breaks and the argument-list alignment. The alignment sets passed to the constructor are
 * shared with the helper providers built there, so every rule lands in the same store.
 */
using System;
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
    internal class OpenRowSetRuleProvider :
        IRuleProvider<OpenRowsetTableReference>,
        IRuleProvider<BulkOpenRowset>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ParenthesisedListRuleProvider _functionParenthesisedListRuleProvider;

        public OpenRowSetRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            var functionCallParenthesisFormatOptions = ParenthesisRuleProvider.FunctionCall(_alignments, options);
            var functionParenthesisedListListSeparatorOptions = ListRuleProvider.FunctionCall(_alignments, options);
            // Function-call parenthesis and separator options make the argument list follow the
            // same layout as an ordinary function call.
            _functionParenthesisedListRuleProvider =
                new ParenthesisedListRuleProvider(_alignments, options, functionParenthesisedListListSeparatorOptions, functionCallParenthesisFormatOptions);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, options);
        }

        public void ProvideFor(OpenRowsetTableReference fragment)
        {
            // Arguments that were not written are null and are dropped. The remaining ones are
            // re-sorted by token index, so the layout follows the written order and not the order
            // of this initializer.
            var orderedParameters =
                new List<TSqlFragment>
                {
                    fragment.ProviderName, fragment.DataSource, fragment.UserId, fragment.Password, fragment.ProviderString,
                    fragment.Object, fragment.Query
                }
                .Where(x => x != null)
                .OrderBy(x => x.FirstTokenIndex)
                .ToList();

            ProvideCommonRules(fragment, orderedParameters);
        }

        public void ProvideFor(BulkOpenRowset fragment)
        {
            // The data files come first in the list but are still re-sorted by token index with the
            // options, so the written order decides the layout.
            var parameters = new List<TSqlFragment>(fragment.DataFiles);
            parameters.AddRange(fragment.Options);

            // Null entries are removed before sorting because FirstTokenIndex is read from each
            // item.
            var orderedParameters =
                parameters
                .Where(x => x != null)
                .OrderBy(x => x.FirstTokenIndex)
                .ToList();

            ProvideCommonRules(fragment, orderedParameters);
        }

        private void ProvideCommonRules(TableReferenceWithAlias fragment, IEnumerable<TSqlFragment> orderedParameters)
        {
            // Clause alignment is added first, and the break rule is then attached to the
            // fragment's own alignment set.
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var newBreakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            // The OPENROWSET keyword serves twice: as a break point and as the anchor for the
            // argument list.
            var openToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.OpenRowSet);
            newBreakRule.BreakOn(openToken);

            // An AS break is added only when an alias exists, because otherwise there is no AS
            // token to break on.
            if (fragment.Alias != null)
            {
                newBreakRule.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.As));
            }

            // The sorted arguments are aligned relative to the OPENROWSET token.
            _functionParenthesisedListRuleProvider.AlignListTo(orderedParameters, openToken);
        }
    }
}
