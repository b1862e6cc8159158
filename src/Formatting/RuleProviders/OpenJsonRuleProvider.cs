/*
 * Formats OPENJSON table references and the column entries of their WITH schema. A function-call
 * list provider aligns the arguments to OPENJSON. A plain parenthesised-list provider aligns the
 * schema column list to the WITH token. Both keywords share one clause break rule on the
 * reference, after DDL-style clause alignment is applied from the first token. Each schema item is
 * handled separately, aligning its data type's parameters.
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
    internal class OpenJsonRuleProvider : IRuleProvider<OpenJsonTableReference>, IRuleProvider<SchemaDeclarationItem>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ParenthesisedListRuleProvider _functionParenthesisedListRuleProvider;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public OpenJsonRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            var functionCallParenthesisRuleProvider = ParenthesisRuleProvider.FunctionCall(_alignments, options);
            var listRuleProvider = ListRuleProvider.FunctionCall(_alignments, options);
            _functionParenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, options, listRuleProvider, functionCallParenthesisRuleProvider);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, options, null, null);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, options);
        }

        public void ProvideFor(OpenJsonTableReference fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            var openJsonToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("OPENJSON");

            // OPENJSON becomes a break point only when a schema follows, so a bare OPENJSON(@json)
            // gets no break on OPENJSON.
            if (fragment.SchemaDeclarationItems.Any())
            {
                breakRule.BreakOn(openJsonToken);
            }

            // The JSON expression is always the first argument, and the path is added only when
            // present. OPENJSON(@j, '$.items') gives two elements, while OPENJSON(@j) gives one.
            var elements = new List<TSqlFragment> { fragment.Variable };

            if (fragment.RowPattern != null)
            {
                elements.Add(fragment.RowPattern);
            }

            _functionParenthesisedListRuleProvider.AlignListTo(elements, openJsonToken);

            if (fragment.SchemaDeclarationItems.Any())
            {
                // The break point and the column list anchor are the With-typed token found in the
                // reference's tokens.
                var asToken = fragment.GetNonWhitespaceTokens()
                                      .FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(asToken);
                _parenthesisedListRuleProvider.AlignListTo(fragment.SchemaDeclarationItems, asToken);
            }
        }

        public void ProvideFor(SchemaDeclarationItem fragment)
        {
            // Only built-in SQL types with parameters qualify, such as the 200 in nvarchar(200).
            // Parameterless types like int and non-SqlDataTypeReference types are skipped. The
            // list aligns to the type's first token.
            if (fragment.ColumnDefinition.DataType is SqlDataTypeReference dataTypeReference && dataTypeReference.Parameters.Any())
            {
                _functionParenthesisedListRuleProvider.AlignListTo(dataTypeReference.Parameters,
                                                                   fragment.ColumnDefinition.DataType.GetNonWhitespaceTokens().FirstNonComment());
            }
        }
    }
}
