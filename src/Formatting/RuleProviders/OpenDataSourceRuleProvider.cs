/*
 * Lays out OPENDATASOURCE(provider, init string) as a function call. The constructor joins
 * function-call flavoured list and parenthesis providers into one parenthesised-list provider.
 * ProvideFor aligns the argument list to the OPENDATASOURCE keyword token.
 */
using System.Collections.Generic;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class OpenDataSourceRuleProvider : IRuleProvider<AdHocDataSource>
    {
        private readonly ParenthesisedListRuleProvider _functionParenthesisedListRuleProvider;

        public OpenDataSourceRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            var functionCallParenthesisRuleProvider = ParenthesisRuleProvider.FunctionCall(alignments, options);
            var listRuleProvider = ListRuleProvider.FunctionCall(alignments, options);
            _functionParenthesisedListRuleProvider = new ParenthesisedListRuleProvider(alignments, options, listRuleProvider, functionCallParenthesisRuleProvider);
        }

        public void ProvideFor(AdHocDataSource fragment)
        {
            // The AST holds the two arguments as separate properties. They are gathered in source
            // order into the list that AlignListTo expects.
            var parameters = new List<TSqlFragment>
                             {
                                 fragment.ProviderName,
                                 fragment.InitString
                             };
            _functionParenthesisedListRuleProvider.AlignListTo(parameters, fragment.GetNonWhitespaceTokens()
                                                                                   .FirstTokenOfType(TSqlTokenType.OpenDataSource));
        }
    }
}
