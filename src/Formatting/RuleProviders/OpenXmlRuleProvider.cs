/*
 * Sets layout rules for OPENXML table references. Clause alignment and DDL collapse are set on the
 * fragment's alignment set, and a clause break rule is attached to it. The three function
 * arguments are aligned to the OPENXML token using function-call options. When a WITH part exists,
 * breaks are placed before OPENXML and WITH, and any schema declaration items are aligned to the
 * WITH token by a second list provider.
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
    internal class OpenXmlRuleProvider : IRuleProvider<OpenXmlTableReference>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ParenthesisedListRuleProvider _functionParenthesisedListRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public OpenXmlRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            var functionCallParenthesisFormatOptions = ParenthesisRuleProvider.FunctionCall(_alignments, _options);
            var functionParenthesisedListListSeparatorOptions = ListRuleProvider.FunctionCall(_alignments, _options);
            _functionParenthesisedListRuleProvider =
                new ParenthesisedListRuleProvider(_alignments, _options, functionParenthesisedListListSeparatorOptions,
                    functionCallParenthesisFormatOptions);
            // This provider is built without the function-call separator and parenthesis options
            // that the first one receives. It serves only the schema declaration list.
            _parenthesisedListRuleProvider =
                new ParenthesisedListRuleProvider(_alignments, _options, null, null);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(OpenXmlTableReference fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var set = _alignments.GetOrCreateAlignmentSet(fragment);
            // Collapse is set after the clause alignment and before the break rule is added on the
            // same set.
            set.SetCollapseForDdl(_options);

            var breakRule = set.AddBreakRuleForClauses();

            var openToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.OpenXml);

            // A break before OPENXML is added only when a WITH part follows, either as a schema
            // list or as a table name. A bare OPENXML(...) therefore gets no break here.
            if (fragment.SchemaDeclarationItems.Any() || fragment.TableName != null)
            {
                breakRule.BreakOn(openToken);
            }

            // The arguments keep this fixed order and are not sorted; only nulls are dropped.
            var functionParameters = new List<TSqlFragment>
                {
                    fragment.Variable, fragment.RowPattern, fragment.Flags
                }
                .Where(x => x != null).ToList();
            _functionParenthesisedListRuleProvider.AlignListTo(functionParameters, openToken);

            // A schema list gets both a break before WITH and list alignment under WITH. A table
            // name alone gets only the break, since it has no list to align.
            if (fragment.SchemaDeclarationItems.Any())
            {
                var withToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(withToken);
                _parenthesisedListRuleProvider.AlignListTo(fragment.SchemaDeclarationItems, withToken);
            }
            else if (fragment.TableName != null)
            {
                breakRule.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With));
            }
        }
    }
}
