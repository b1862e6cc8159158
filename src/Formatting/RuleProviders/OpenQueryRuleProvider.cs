/*
 * Aligns the arguments of OPENQUERY(linked_server, 'query') to the OPENQUERY keyword. It uses a
 * list provider configured with separate break types for the first and later items. No parenthesis
 * provider is passed to the parenthesised-list provider.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    class OpenQueryRuleProvider : IRuleProvider<OpenQueryTableReference>
    {
        readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public OpenQueryRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            // The first item is chopped if long, and later items use the function argument break
            // option.
            var listRuleProvider = new ListRuleProvider(alignments, options,
                                                               firstItemBreakType: BreakType.ChopIfLong,
                                                               subsequentItemsBreakType: options.FunctionArgumentsBreakType);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(alignments, options, listRuleProvider, null);
        }

        public void ProvideFor(OpenQueryTableReference fragment)
        {
            // The anchor is the OpenQuery token in the reference's own tokens.
            var elements = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.OpenQuery);
            // The linked server and the query text are always passed as a two-element array in
            // source order, with the query as the later item.
            _parenthesisedListRuleProvider.AlignListTo(new TSqlFragment[] { fragment.LinkedServer, fragment.Query }, elements);
        }
    }
}
