/*
 * Formats a parenthesised list of fragments by joining a ParenthesisRuleProvider and a
 * ListRuleProvider over one shared AlignmentSets. AlignListTo first applies the parenthesis rules,
 * then marks the range of the items to be offset if it breaks, then aligns the items to a seed
 * token. The seed depends on where the parenthesis provider puts the closing parenthesis.
 * Factories pair preset list and parenthesis providers for each SQL context, and missing providers
 * default to ListRuleProvider.Parenthesised and a plain ParenthesisRuleProvider.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders.Common
{
    internal class ParenthesisedListRuleProvider
    {
        private readonly AlignmentSets _alignments;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public ParenthesisedListRuleProvider(AlignmentSets alignments, LayoutOptions options,
            ListRuleProvider listRuleProvider = null,
            ParenthesisRuleProvider parenthesisRuleProvider = null)
        {
            _alignments = alignments;
            _listRuleProvider = listRuleProvider ?? ListRuleProvider.Parenthesised(alignments, options);
            _parenthesisRuleProvider = parenthesisRuleProvider ?? new ParenthesisRuleProvider(alignments, options);
        }

        public void AlignListTo(IEnumerable<TSqlFragment> fragments, TSqlParserToken clauseToken)
        {
            // The fragments are read several times below, so they are materialised once; an empty
            // list throws inside the parenthesis provider's call to First.
            var fragmentList = fragments.ToList();

            _parenthesisRuleProvider.AlignTo(fragmentList, clauseToken);

            // This set spans only the list items, not the parentheses, and is flagged to offset
            // its contents when they break.
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(TokenRange.CreateFromFragments(fragmentList));
            alignmentSet.SetOffsetIfBroken();

            // Falls back to the opening parenthesis as the seed only when ShouldAlignToClauseToken
            // is false.
            var clauseSeedToken = ShouldAlignToClauseToken()
                ? clauseToken
                : fragmentList.SurroundingParentheses().Start;

            _listRuleProvider.AlignTo(fragmentList, clauseSeedToken);
        }

        /// <summary>
        /// Returns false only when the closing parenthesis goes on its own line aligned to the
        /// opening bracket. In that one case the items align from "(" as well, and every other
        /// combination keeps the clause token.
        /// </summary>
        private bool ShouldAlignToClauseToken()
        {
            return
                _parenthesisRuleProvider.ClosingParenthesisAlignment != ClosingParenthesisAlignment.ToOpeningBracket ||
                !_parenthesisRuleProvider.PlaceClosingParenthesisOnNewLine;
        }

        public static ParenthesisedListRuleProvider ForCreateDefinitions(AlignmentSets alignments,
            LayoutOptions options)
        {
            var listRuleProvider = ListRuleProvider.CreateTable(alignments, options);
            var parenthesisRuleProvider = ParenthesisRuleProvider.ForCreateAlterStatement(alignments, options);
            return new ParenthesisedListRuleProvider(alignments, options, listRuleProvider, parenthesisRuleProvider);
        }

        public static ParenthesisedListRuleProvider ForConstraintColumns(
            AlignmentSets alignments, LayoutOptions options)
        {
            // Uses the constraint-column break type for both break arguments, with the general
            // parenthesised-expression indent.
            var listRuleProvider = new ListRuleProvider(alignments, options,
                options.ConstraintColumnsBreakType,
                options.ConstraintColumnsBreakType,
                options.IndentParenthesisedExpression);

            // Only ChopAlways and ChopIfLong switch to the expanded form of the layout; every
            // other break type keeps options.ParenthesisLayout unchanged.
            var expandLayout = options.ParenthesisLayout;
            if (options.ConstraintColumnsBreakType == BreakType.ChopAlways ||
                options.ConstraintColumnsBreakType == BreakType.ChopIfLong)
            {
                expandLayout = expandLayout.ToExpandedLayout();
            }

            // The opening break type is forced to the constraint-column setting whatever the
            // layout would give.
            var parenthesisRuleProvider = new ParenthesisRuleProvider(alignments, options,
                openingParenthesisBreakType: options.ConstraintColumnsBreakType,
                parenthesisLayout: expandLayout);

            return new ParenthesisedListRuleProvider(alignments, options, listRuleProvider,
                parenthesisRuleProvider);
        }

        public static ParenthesisedListRuleProvider ForConstraintOptions(AlignmentSets alignments,
            LayoutOptions options)
        {
            // Never for the first break and SimpleWrap for the second, with NoBreaking
            // parentheses, so options stay on the constraint's line and only wrap.
            var listRuleProvider = new ListRuleProvider(alignments, options, BreakType.Never, BreakType.SimpleWrap,
                options.IndentParenthesisedExpression);
            var parenthesisRuleProvider = ParenthesisRuleProvider.NoBreaking(alignments, options);
            return new ParenthesisedListRuleProvider(alignments, options, listRuleProvider,
                parenthesisRuleProvider);
        }

        public static ParenthesisedListRuleProvider ForCreateProcedure(AlignmentSets alignments,
            LayoutOptions options)
        {
            // Passes null as the second break type and uses the CREATE/ALTER indent for the
            // parameter list.
            var listRuleProvider = new ListRuleProvider(alignments, options,
                options.FirstCreateProcedureParamBreakType,
                null,
                options.CreateAlterIndentParenthesisedExpression);
            var parenthesisRuleProvider = ParenthesisRuleProvider.ForCreateAlterStatement(alignments, options);
            return new ParenthesisedListRuleProvider(alignments, options, listRuleProvider, parenthesisRuleProvider);
        }

        public static ParenthesisedListRuleProvider ForInsertColumnLists(AlignmentSets alignments,
            LayoutOptions options)
        {
            // Both providers come from their INSERT column-list factories.
            var listRuleProvider = ListRuleProvider.ForInsertColumnList(alignments, options);
            var parenthesisRuleProvider = ParenthesisRuleProvider.ForInsertColumnList(alignments, options);
            return new ParenthesisedListRuleProvider(alignments, options, listRuleProvider,
                parenthesisRuleProvider);
        }

        public static ParenthesisedListRuleProvider ForInsertValues(AlignmentSets alignments,
            LayoutOptions options)
        {
            // Both providers come from their INSERT VALUES factories.
            var listRuleProvider = ListRuleProvider.ForInsertValues(alignments, options);
            var parenthesisRuleProvider = ParenthesisRuleProvider.ForInsertValues(alignments, options);
            return new ParenthesisedListRuleProvider(alignments, options, listRuleProvider,
                parenthesisRuleProvider);
        }
    }
}
