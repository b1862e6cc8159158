/*
 * Sets whitespace and vertical-alignment rules for aliases in T-SQL select lists, variable
 * assignments and join table references, recording them in the shared AlignmentSets. The
 * select-list and join overloads of FormatAliases each create one vertically linked tokens rule
 * for their node. They feed it an alignment point (AS, = or the alias itself) for each aliased
 * item, and an unaligned line end for items without one, so aliases in one list line up in a
 * column. LayoutOptions.VerticallyAlignAliases decides whether those points are added.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders.Common
{
    internal class AliasRuleProvider
    {
        private readonly AlignmentSets _alignments;

        private readonly LayoutOptions _options;

        public AliasRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void FormatAliases(QuerySpecification clause)
        {
            // One aligner per query specification, so every element of this select list feeds the
            // same column; it is created even when vertical alignment is off, in which case no
            // points are added.
            var verticalAligner = _alignments.GetOrCreateAlignmentSet(clause).AddVerticallyLinkedTokens();
            foreach (var selectElement in clause.SelectElements)
            {
                var scalarExpression = selectElement as SelectScalarExpression;
                if (scalarExpression != null)
                {
                    FormatSelectScalarExpressionAlias(scalarExpression);
                    if (_options.VerticallyAlignAliases)
                        VerticallyAlignSelectScalarExpression(scalarExpression, verticalAligner);
                }

                var selectVariable = selectElement as SelectSetVariable;
                if (selectVariable != null && _options.VerticallyAlignAliases)
                {
                    // For '@var = expr' elements the '=' right after the variable is the alignment
                    // point; any other token gives null and the element adds nothing.
                    var columnValue = selectVariable.Variable
                        .GetNonWhitespaceTokensAfterFragment()
                        .FirstNonComment()
                        .IfOfType(TSqlTokenType.EqualsSign);
                    if (columnValue != null) verticalAligner.AddAlignmentPoint(columnValue);
                }
            }
        }

        public void FormatAliases(JoinTableReference join)
        {
            if (_options.VerticallyAlignAliases)
            {
                var verticalAligner = _alignments.GetOrCreateAlignmentSet(join).AddVerticallyLinkedTokens();
                VerticallyAlignJoinAliases(join, verticalAligner);
            }
        }

        public void FormatAliases(TableReferenceWithAlias aliasTableReference)
        {
            if (aliasTableReference.Alias == null)
                return;

            // The alias's first identifier token gets the same whitespace setting used for an AS
            // keyword or a bare alias in a select list.
            var alias = aliasTableReference.Alias.GetNonWhitespaceTokens().FirstIdentifierToken();
            _alignments.GetOrCreateAlignmentSet(alias).SetWhitespace(0, true, false, false);
        }

        private static void VerticallyAlignJoinAliases(JoinTableReference join, VerticallyLinkedTokensRule verticalAligner)
        {
            // Joins nest to the left, so in 'a JOIN b JOIN c' the outer join's first reference is
            // the inner join; recursing there first adds a, b, c in source order to one aligner.
            // Only QualifiedJoin is descended into; other references that are not
            // TableReferenceWithAlias become null and add nothing.
            if (join.FirstTableReference is QualifiedJoin qualifiedJoin)
                VerticallyAlignJoinAliases(qualifiedJoin, verticalAligner);
            else
                VerticallyAlignTableAlias(join.FirstTableReference as TableReferenceWithAlias, verticalAligner);
            VerticallyAlignTableAlias(join.SecondTableReference as TableReferenceWithAlias, verticalAligner);
        }

        private static void VerticallyAlignTableAlias(TableReferenceWithAlias table, VerticallyLinkedTokensRule verticalAligner)
        {
            if (table?.Alias != null)
            {
                var alignmentPoint = GetVerticalAlignmentPointForAliasedTable(table);
                verticalAligner.AddAlignmentPoint(alignmentPoint);
            }
            else if (table != null)
            {
                // An unaliased table still registers its first token as an unaligned line end.
                var lineEnd = table.GetNonWhitespaceTokens().FirstOrDefault();
                verticalAligner.AddUnalignedLineEndPoint(lineEnd);
            }
        }

        private static TSqlParserToken GetVerticalAlignmentPointForAliasedTable(TableReferenceWithAlias table)
        {
            // Aligns on AS when the alias is written 'AS x', otherwise on the alias token itself.
            return
                table.Alias.GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.As)
                ?? table.Alias.GetNonWhitespaceTokens().FirstNonComment();
        }

        private void FormatSelectScalarExpressionAlias(SelectScalarExpression scalarExpression)
        {
            // alias is the AS before the column name and aliasEquals the '=' before the
            // expression; each is null when that keyword is not the nearest non-comment token.
            var alias = scalarExpression.ColumnName?.GetNonWhitespaceTokensBeforeFragment()
                .FirstNonComment().IfOfType(TSqlTokenType.As);
            var aliasEquals = scalarExpression.Expression.GetNonWhitespaceTokensBeforeFragment()
                .FirstNonComment().IfOfType(TSqlTokenType.EqualsSign);
            var isSpaceAfterAlias = aliasEquals != null;
            var isSpaceBeforeAlias = scalarExpression.ColumnName != null;
            // Exclusive cases: 'expr AS name' sets whitespace on AS, 'name = expr' passes '=' to
            // the equals rule, 'expr name' sets it on the name; an item with no alias gets none.
            if (!isSpaceAfterAlias && alias != null)
            {
                _alignments.GetOrCreateAlignmentSet(alias).SetWhitespace(0, true, false, false);
            }
            else if (isSpaceAfterAlias)
            {
                _alignments.AddRuleForEquals(aliasEquals, _options);
            }
            else if (isSpaceBeforeAlias)
            {
                TSqlFragment columnName = scalarExpression.ColumnName;
                _alignments.GetOrCreateAlignmentSet(columnName).SetWhitespace(0, true, false, false);
            }
        }

        private static void VerticallyAlignSelectScalarExpression(SelectScalarExpression scalarExpression, VerticallyLinkedTokensRule verticalAligner)
        {
            if (scalarExpression.ColumnName != null)
            {
                var alignmentPoint = GetVerticalAlignmentPointForAliasedColumn(scalarExpression);
                verticalAligner.AddAlignmentPoint(alignmentPoint);
            }
            else
            {
                TSqlParserToken lineEnd = scalarExpression.Expression.GetNonWhitespaceTokens().FirstOrDefault();
                verticalAligner.AddUnalignedLineEndPoint(lineEnd);
            }
        }

        private static TSqlParserToken GetVerticalAlignmentPointForAliasedColumn(SelectScalarExpression scalarExpression)
        {
            var columnNameStartOffset = scalarExpression.ColumnName?.StartOffset;
            var expressionStartOffset = scalarExpression.Expression.StartOffset;
            // Offsets separate the two forms: in 'SELECT total = a + b' the name starts at 7 and
            // the expression at 15, so 7 < 15 picks '='; for 'SELECT a + b AS total' it is false.
            var aliasIsBeforeExpression = columnNameStartOffset < expressionStartOffset;

            if (aliasIsBeforeExpression)
                return scalarExpression.Expression.GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.EqualsSign);
            // This takes the nearest non-whitespace token even if it is a comment, so AS is used
            // only when it directly precedes the name; otherwise the name's first token is.
            return scalarExpression.ColumnName.GetNonWhitespaceTokensBeforeFragment().FirstOrDefault()
                       .IfOfType(TSqlTokenType.As)
                   ?? scalarExpression.ColumnName.GetNonWhitespaceTokens().FirstOrDefault();
        }
    }
}
