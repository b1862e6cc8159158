/*
 * Lays out the VALUES part of INSERT statements, MERGE insert actions and inline derived tables.
 * The constructor builds several list and parenthesis providers up front from the layout options.
 * ProvideFor(ValuesInsertSource) places the breaks between the rows as a whole, and
 * ProvideFor(RowValue) lays out the columns inside each row. Both anchor to the VALUES keyword of
 * the nearest enclosing statement on the alignment fragment stack. The
 * InsertValuesListParenthesisLayout option decides whether the first row starts on a new line, and
 * that in turn decides which provider the later rows use.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class ValuesRuleProvider : IRuleProvider<ValuesInsertSource>, IRuleProvider<RowValue>
    {
        private readonly AlignmentSets _alignments;
        /// <summary>
        /// Used for rows inside an inline derived table, whose column breaks follow the InValues
        /// options rather than the insert options.
        /// </summary>
        private readonly ParenthesisedListRuleProvider _inValuesParenthesisedListRuleProvider;
        private readonly ListRuleProvider _listOfInsertValuesListsRuleProvider;
        private readonly LayoutOptions _options;
        /// <summary>
        /// Used for rows after the first when the first row stays on the VALUES line; its
        /// parentheses follow InsertValuesListParenthesisLayout.
        /// </summary>
        private readonly ParenthesisedListRuleProvider _subsequentValuesListsRuleProvider;
        private readonly ParenthesisedListRuleProvider _valuesListsListRuleProvider;

        public ValuesRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            var listRuleProviderForInValues = new ListRuleProvider(_alignments, _options, _options.InValuesFirstItemBreakType, _options.InValuesSubsequentListItemsBreakType);
            var listRuleProviderForRowValue = new ParenthesisRuleProvider(
                _alignments,
                _options);
            _inValuesParenthesisedListRuleProvider = new ParenthesisedListRuleProvider(
                _alignments,
                _options,
                listRuleProviderForInValues,
                listRuleProviderForRowValue);

            // The break before the first row follows the parenthesis layout option, while the
            // breaks between later rows are always chopped.
            _listOfInsertValuesListsRuleProvider = new ListRuleProvider(
                _alignments, _options,
                ParenthesisLayoutConverter.OpeningParenthesisBreakType(options.InsertValuesListParenthesisLayout),
                BreakType.ChopAlways);

            _valuesListsListRuleProvider = ParenthesisedListRuleProvider.ForInsertValues(alignments, options);

            _subsequentValuesListsRuleProvider = new ParenthesisedListRuleProvider(
                _alignments,
                _options,
                ListRuleProvider.ForInsertValues(_alignments, _options),
                new ParenthesisRuleProvider(
                    _alignments,
                    _options,
                    parenthesisLayout: _options.InsertValuesListParenthesisLayout));
        }

        /// <summary>
        /// Takes the first token of the statement and appropriately
        /// lays out the ROW values
        /// </summary>
        public void ProvideFor(RowValue fragment)
        {
            // Unlike the ValuesInsertSource overload, this lookup also accepts InlineDerivedTable,
            // so rows of a derived table get the InValues layout below.
            var parent = _alignments.FragmentStack.FirstOfType(typeof(InsertSpecification), typeof(InsertMergeAction), typeof(InlineDerivedTable));
            var firstToken = parent
                .GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Values);

            if (parent is InlineDerivedTable)
            {
                _inValuesParenthesisedListRuleProvider.AlignListTo(fragment.ColumnValues, firstToken);
            }
            else if (parent != null)
            {
                // When the first row starts on a new line, every row shares one layout; otherwise
                // only the first row does. For example, with three rows and an opening break that
                // is neither ChopAlways nor ChopIfLongOrMultipleItems, rows two and three go to
                // the subsequent-row provider.
                if (IsFirstRowValue(fragment, parent) || FirstRowValueListIsOnNewLine())
                {
                    _valuesListsListRuleProvider.AlignListTo(fragment.ColumnValues, firstToken);
                }
                else
                {
                    _subsequentValuesListsRuleProvider.AlignListTo(fragment.ColumnValues, firstToken);
                }
            }
        }

        /// <summary>
        /// Takes the VALUES statement and appropriately
        /// lays out the ROW values
        /// </summary>
        public void ProvideFor(ValuesInsertSource fragment)
        {
            var parent = _alignments.FragmentStack.FirstOfType(typeof(InsertSpecification), typeof(InsertMergeAction));
            var firstToken = parent
                .GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Values);

            if (fragment.RowValues.Any())
            {
                _listOfInsertValuesListsRuleProvider.AlignTo(fragment.RowValues, firstToken, true);

                // Passing the row count as the item count makes the break rule depend on the number
                // of rows rather than apply unconditionally; the break is placed before the first
                // row.
                if (FirstRowValueListIsOnNewLine())
                {
                    _alignments.GetOrCreateAlignmentSet(fragment)
                        .AddBreakRule(
                            ParenthesisLayoutConverter.OpeningParenthesisBreakType(_options.InsertValuesListParenthesisLayout),
                            itemCount: fragment.RowValues.Count)
                        .BreakOn(fragment.RowValues.First());
                }
            }
        }

        /// <summary>
        /// Decides by reference identity, so a row that is textually equal to the first row still
        /// counts as a later row. For an InsertSpecification the source is cast to
        /// ValuesInsertSource, and any other parent, including InlineDerivedTable, gives false.
        /// </summary>
        private static bool IsFirstRowValue(RowValue fragment, TSqlFragment parent)
        {
            var insertSpecification = parent as InsertSpecification;

            if (insertSpecification != null)
            {
                var rowValues = ((ValuesInsertSource)insertSpecification.InsertSource).RowValues;
                return ReferenceEquals(fragment, rowValues.First());
            }

            var insertMergeAction = parent as InsertMergeAction;

            if (insertMergeAction != null)
            {
                var rowValues = insertMergeAction.Source.RowValues;
                return ReferenceEquals(fragment, rowValues.First());
            }

            return false;
        }

        /// <summary>
        /// True for the two opening-parenthesis break types that can place the first row on its own
        /// line; every other layout keeps it on the VALUES line.
        /// </summary>
        private bool FirstRowValueListIsOnNewLine()
        {
            return ParenthesisLayoutConverter.OpeningParenthesisBreakType(_options.InsertValuesListParenthesisLayout) == BreakType.ChopAlways
                || ParenthesisLayoutConverter.OpeningParenthesisBreakType(_options.InsertValuesListParenthesisLayout) == BreakType.ChopIfLongOrMultipleItems;
        }
    }
}
