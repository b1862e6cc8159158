/*
 * Sets the layout rules for derived tables, meaning subqueries and VALUES tables used as table
 * sources. Both entry points first pick an anchor token, in this order: the start of a join, the
 * USING of an enclosing MERGE, the FROM keyword of the enclosing FROM clause, or else the first
 * non-comment token of the first fragment the stack yields. They then left-align the table, or an
 * enclosing pivot, to that anchor with no offset. After that they align the parenthesised body
 * and, for VALUES tables, the rows and the optional column list.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class DerivedTableRuleProvider : IRuleProvider<QueryDerivedTable>,
                                              IRuleProvider<InlineDerivedTable>
    {
        /// <summary>
        /// Receives every rule this provider sets; its FragmentStack supplies the enclosing
        /// fragments that decide the anchor token.
        /// </summary>
        private readonly AlignmentSets _alignments;
        private readonly ListRuleProvider _listValuesColumnsRuleProvider;
        private readonly ListRuleProvider _listValuesRowsRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedExpressionRuleProvider _parenthesisedExpressionRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public DerivedTableRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            // This provider handles only the column list; the VALUES rows get their own
            // ParenthesisRuleProvider built without suppressed line breaks.
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, options, suppressLineBreaks: true);

            // Both break types are SimpleWrap here, whereas the rows list below is built with the
            // default break types.
            _listValuesColumnsRuleProvider = new ListRuleProvider(_alignments, options, BreakType.SimpleWrap, BreakType.SimpleWrap);

            // Held only inside the parenthesised-expression provider, which uses it for the
            // subquery body and for the VALUES rows.
            var parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, options);
            _listValuesRowsRuleProvider = new ListRuleProvider(_alignments, options);
            _parenthesisedExpressionRuleProvider = new ParenthesisedExpressionRuleProvider(_alignments, options,
                parenthesisRuleProvider);
        }

        public void ProvideFor(QueryDerivedTable fragment)
        {
            // Computed once so the table and its body share the same anchor.
            var tokenToAlignTableTo = GetTokenToAlignTableTo(fragment);
            AlignTable(fragment, tokenToAlignTableTo);

            // Collapse goes on the derived table's own set even when AlignTable put the alignment
            // on an enclosing pivot instead.
            _alignments.GetOrCreateAlignmentSet(fragment).SetCollapseForSubquery(_options);

            _parenthesisedExpressionRuleProvider.AlignTo(fragment.QueryExpression, tokenToAlignTableTo);
        }

        public void ProvideFor(InlineDerivedTable fragment)
        {
            var tokenToAlignTableTo = GetTokenToAlignTableTo(fragment);
            AlignTable(fragment, tokenToAlignTableTo);

            // With no rows the VALUES keyword is never looked up and no row rules are added.
            if (fragment.RowValues.Any())
            {
                var valuesStart = fragment.GetNonWhitespaceTokens()
                                          .FirstTokenOfType(TSqlTokenType.Values);

                // Wrapping the rows as one fragment that starts at VALUES lets the keyword and all
                // rows be aligned together to the clause token.
                var buildFragmentWithStart = fragment.RowValues.AsFakeFragmentWithStart(valuesStart);
                _parenthesisedExpressionRuleProvider.AlignTo(buildFragmentWithStart, tokenToAlignTableTo);

                // Each row is then aligned to the VALUES keyword.
                _listValuesRowsRuleProvider.AlignTo(fragment.RowValues, valuesStart);
            }

            // Column names are optional, as in "(VALUES (1, 2)) AS t(a, b)"; when present, their
            // parentheses and items align to the clause token.
            if (fragment.Columns.Any())
            {
                _parenthesisRuleProvider.AlignTo(fragment.Columns, tokenToAlignTableTo);
                _listValuesColumnsRuleProvider.AlignTo(fragment.Columns, tokenToAlignTableTo, false);
            }
        }

        private TSqlParserToken GetTokenToAlignTableTo(TSqlFragment fragment)
        {
            // A join anchor wins over every other case, so a derived table after JOIN lines up
            // under the join rather than under FROM.
            var joinToken = JoinRuleProvider.GetStartOfJoinBeforeTableReference(fragment);
            if (joinToken != null)
            {
                return joinToken;
            }

            // MERGE is checked before FROM, so a source in MERGE ... USING anchors to USING.
            var mergeSpecification = _alignments.FragmentStack.FirstOfType<MergeSpecification>();
            if (mergeSpecification != null)
            {
                // MERGE ... USING (SELECT * FROM Table);
                return mergeSpecification.TableReference.GetNonWhitespaceTokensBeforeFragment()
                                         .FirstNonComment()
                                         .IfOfType("USING");
            }

            // Uses the FROM keyword of the nearest FROM clause on the stack.
            var fromClause = _alignments.FragmentStack.FirstOfType<FromClause>();
            if (fromClause != null)
            {
                return fromClause.GetNonWhitespaceTokens()
                                 .FirstTokenOfType(TSqlTokenType.From);
            }

            // UPDATE ... FROM ( SELECT * FROM #table) table;
            // INSERT ... SELECT * FROM (SELECT * FROM #table) AS table;
            return _alignments.FragmentStack.FirstOfType<TSqlFragment>()
                              .GetNonWhitespaceTokens()
                              .FirstNonComment();
        }

        /// <summary>
        /// Left alignment with no offset puts the table in the same column as the clause token.
        /// </summary>
        private void AlignTable(TSqlFragment fragment, TSqlParserToken clauseToken)
        {
            // The cast yields null when the nearest aliased-table parent is not a pivot, which
            // leads to the else branch.
            var pivotedTableReference = _alignments.FragmentStack
                                                   .FirstParentOfType<TableReferenceWithAlias>()
                                          as PivotedTableReference;

            if (pivotedTableReference != null)
            {
                // Inside a pivot, the rule goes on the pivot so the whole pivoted reference moves
                // with the clause token.
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(pivotedTableReference);
                alignmentSet.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
                alignmentSet.WithNoOffset();
            }
            else
            {
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
                alignmentSet.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
                alignmentSet.WithNoOffset();
            }
        }
    }
}
