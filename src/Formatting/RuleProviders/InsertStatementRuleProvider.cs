/*
 * Adds layout rules for INSERT statements. The target table and optional column list are aligned
 * to the INSERT keyword, and a SELECT source is aligned as a clause. Break rules are registered
 * for the items and for the source, and row-filter line breaks are added last by a new
 * RowFilterRuleProvider.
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
    internal class InsertStatementRuleProvider : IRuleProvider<InsertSpecification>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ParenthesisedListRuleProvider _columnParenthesisedListRuleProvider;
        private readonly ListRuleProvider _insertTableListRuleProvider;
        private readonly LayoutOptions _options;

        public InsertStatementRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = new ClauseAlignmentRuleProvider(_alignments, _options);
            _columnParenthesisedListRuleProvider = ParenthesisedListRuleProvider.ForInsertColumnLists(_alignments, _options);
            // PreferBreakBeforeInsertTable chooses between always chopping before the target table
            // and never breaking there.
            _insertTableListRuleProvider =
                new ListRuleProvider(alignments, options, _options.PreferBreakBeforeInsertTable ? BreakType.ChopAlways : BreakType.Never);
        }

        public void ProvideFor(InsertSpecification fragment)
        {
            var insertInto = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Insert);
            var insertTargetToken = fragment.Target.GetNonWhitespaceTokens().FirstNonComment();

            // The statement's own alignment set gets three rules: DML collapse, a break rule named
            // Items using the general first-item break type, and a vertical link anchored at the
            // target's first token.
            AlignmentSet insertAlignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            insertAlignmentSet.SetCollapseForDml(_options);
            insertAlignmentSet.AddBreakRule(_options.FirstListItemBreakType, "Items");
            insertAlignmentSet.AddVerticallyLinkedTokens("Items").AddAlignmentPoint(insertTargetToken);

            // The clause break rule is created here, but it is only told which fragment to break
            // on after the target, columns and source have been aligned.
            RuleCollection.Rules.BreakRule breakRule = insertAlignmentSet.AddBreakRuleForClauses();

            _insertTableListRuleProvider.AlignTo(fragment.Target.ToList(), insertInto, true);

            if (fragment.Columns.Any()) _columnParenthesisedListRuleProvider.AlignListTo(fragment.Columns, insertInto);

            // Only a SELECT-based source is aligned as a clause. Any other source still gets the
            // break rule below.
            if (fragment.InsertSource is SelectInsertSource)
            {
                _clauseAlignmentRuleProvider.AlignTo(fragment.InsertSource, insertInto, insertTargetToken);
            }

            breakRule.BreakOn(fragment.InsertSource);
            var rowFilterRuleProvider = new RowFilterRuleProvider(_alignments, _options);
            rowFilterRuleProvider.AddLineBreaksForRowFilter(fragment);
        }
    }
}
