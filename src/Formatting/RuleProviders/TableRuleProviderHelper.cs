/*
 * Lays out the body of a table definition: columns, constraints, indexes and an optional
 * system-time period are merged, sorted by position in the source, and aligned to one token as a
 * single parenthesised list. When the option is set, it also builds two vertical alignment groups
 * over the column definitions, one for where each data type starts and one for what follows it.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class TableRuleProviderHelper
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public TableRuleProviderHelper(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisedListRuleProvider = ParenthesisedListRuleProvider.ForCreateDefinitions(_alignments, _options);
        }

        public void ProvideForCommonTable(TSqlFragment fragment, TableDefinition definition,
            TSqlParserToken tokenToAlignTo)
        {
            // A null definition leaves the layout untouched and skips vertical alignment.
            if (definition == null)
            {
                return;
            }

            var columnDefinitions = definition.ColumnDefinitions;
            // Union groups items by kind and drops duplicates, so the list is sorted by
            // StartOffset below; for "a INT, CONSTRAINT pk ..., b INT" the order becomes a, pk, b
            // as written.
            var fragments =
                columnDefinitions.Union<TSqlFragment>(definition.TableConstraints)
                    .Union(definition.Indexes)
                    .ToList();

            if (definition.SystemTimePeriod != null)
            {
                fragments.Add(definition.SystemTimePeriod);
            }

            _parenthesisedListRuleProvider.AlignListTo(
                fragments.OrderBy(element => element.StartOffset).ToList(),
                tokenToAlignTo);

            if (_options.VerticallyAlignColumnDefinitions)
            {
                VerticallyAlignColumns(fragment, columnDefinitions);
            }
        }

        private void VerticallyAlignColumns(TSqlFragment fragment,
            IList<ColumnDefinition> columnDefinitions)
        {
            // Two distinct vertically linked groups on the same alignment set: data types, and the
            // tokens after them.
            var dataTypeVertical = _alignments.GetOrCreateAlignmentSet(fragment).AddVerticallyLinkedTokens();
            var constraintVertical = _alignments.GetOrCreateAlignmentSet(fragment).AddVerticallyLinkedTokens();

            foreach (var columnDefinition in columnDefinitions)
            {
                if (columnDefinition.DataType != null)
                {
                    dataTypeVertical.AddAlignmentPoint(columnDefinition.DataType.GetNonWhitespaceTokens().FirstNonComment());
                    // The token after the data type counts only while it lies inside the column
                    // definition; in "a INT NOT NULL" it is NOT, while in "a INT," the comma is
                    // outside, so the column's last token is added as an unaligned line end
                    // instead.
                    var possibleEndBracket = columnDefinition.DataType.GetNonWhitespaceTokensAfterFragment()
                        .FirstNonComment().IfWithinFragment(columnDefinition);

                    if (possibleEndBracket != null)
                    {
                        constraintVertical.AddAlignmentPoint(possibleEndBracket);
                    }
                    else
                    {
                        constraintVertical.AddUnalignedLineEndPoint(
                            columnDefinition.GetNonWhitespaceTokensReversed().FirstNonComment());
                    }
                }
                else if (columnDefinition.ComputedColumnExpression != null)
                {
                    // Computed columns have no data type, so their AS keyword joins the data-type
                    // column; a column with neither adds no points.
                    var asKeyword = columnDefinition.ComputedColumnExpression.GetNonWhitespaceTokensBeforeFragment()
                        .FirstTokenOfType(TSqlTokenType.As);
                    dataTypeVertical.AddAlignmentPoint(asKeyword);
                }
            }
        }
    }
}
