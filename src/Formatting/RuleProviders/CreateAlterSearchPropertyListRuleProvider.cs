/*
 * Lays out CREATE and ALTER SEARCH PROPERTY LIST statements and their ADD actions. CREATE
 * collapses according to the DDL options and aligns clauses after its first token. It breaks at
 * FROM when a source list is present and at AUTHORIZATION when an owner is present. ALTER only
 * aligns clauses after its first token. An ADD action breaks at ADD and at WITH. It then gathers
 * its description, integer id and set guid as fragments labelled with their option keywords. Each
 * of these gets an equals rule, and together they are aligned as a parenthesised list after WITH.
 */
using System.Collections.Generic;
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
    internal class CreateAlterSearchPropertyListRuleProvider :
        IRuleProvider<CreateSearchPropertyListStatement>,
        IRuleProvider<AlterSearchPropertyListStatement>,
        IRuleProvider<AddSearchPropertyListAction>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateAlterSearchPropertyListRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateSearchPropertyListStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);

            var clauseBreakRule = alignmentSet.AddBreakRuleForClauses();

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // A FROM clause exists only when the list is copied from a source list; its keyword is
            // the first non-comment token before that source.
            if (fragment.SourceSearchPropertyList != null)
            {
                var fromClauseToken =
                    fragment.SourceSearchPropertyList.GetNonWhitespaceTokensBeforeFragment()
                            .FirstNonComment()
                            .IfOfType(TSqlTokenType.From);
                clauseBreakRule.BreakOn(fromClauseToken);
            }

            if (fragment.Owner != null)
            {
                var authorizationClauseToken =
                    fragment.Owner.GetNonWhitespaceTokensBeforeFragment()
                            .FirstNonComment()
                            .IfOfType(TSqlTokenType.Authorization);
                clauseBreakRule.BreakOn(authorizationClauseToken);
            }
        }

        public void ProvideFor(AlterSearchPropertyListStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
        }

        public void ProvideFor(AddSearchPropertyListAction fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var clauseBreakRule = alignmentSet.AddBreakRuleForClauses();

            // Both lookups scan the action's tokens from the start, so the first ADD and the first
            // WITH in the action are the ones used.
            var addToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Add);
            var withToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
            clauseBreakRule.BreakOn(addToken);
            clauseBreakRule.BreakOn(withToken);

            // The list is built once and used both for the equals rules and for the list
            // alignment, so both see the same fragments in the same order.
            var options = GetOptions(fragment);
            foreach (var option in options)
            {
                _alignments.AddRuleForEquals(option, _options);
            }

            _parenthesisedListRuleProvider.AlignListTo(options, withToken);
        }

        /// <summary>
        /// Returns zero to three fragments, one for each property the action sets, each wrapped by
        /// AsFakeFragmentWithStart with its option keyword.
        /// </summary>
        private static List<TSqlFragment> GetOptions(AddSearchPropertyListAction fragment)
        {
            var options = new List<TSqlFragment>();

            if (fragment.Description != null)
            {
                options.Add(fragment.Description.AsFakeFragmentWithStart("PROPERTY_DESCRIPTION"));
            }

            if (fragment.Id != null)
            {
                options.Add(fragment.Id.AsFakeFragmentWithStart("PROPERTY_INT_ID"));
            }

            if (fragment.Guid != null)
            {
                options.Add(fragment.Guid.AsFakeFragmentWithStart("PROPERTY_SET_GUID"));
            }


            // Sorting by StartOffset restores source order in place of the fixed order above. For
            // example, if the guid is written before the id, the guid fragment comes first, so the
            // parenthesised list follows the text.
            return options.OrderBy(x => x.StartOffset).ToList();
        }
    }
}
