/*
 * Lays out an IIF call. The whole call may collapse onto one line up to the wrap column. Otherwise
 * its predicate, THEN value and ELSE value are aligned as a list under the IIF token.
 */
using System.Collections.Generic;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class IifCallRuleProvider : IRuleProvider<IIfCall>
    {
        private readonly AlignmentSets _alignments;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public IifCallRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            // Both break types are ChopIfLong. A long IIF therefore puts its arguments on separate
            // lines rather than wrapping only some of them.
            _listRuleProvider = new ListRuleProvider(alignments, options, BreakType.ChopIfLong, BreakType.ChopIfLong, true);
        }

        public void ProvideFor(IIfCall fragment)
        {
            _alignments.GetOrCreateAlignmentSet(fragment).SetCollapse(_options.WrapColumn, false);
            // Here IfOfType matches on the token's text, "IIF", rather than on a token type.
            var iifToken = fragment.GetNonWhitespaceTokens().FirstNonComment().IfOfType("IIF");
            // The three arguments are added in source order, so breaks fall before the THEN and
            // ELSE values.
            var parameters = new List<TSqlFragment> { fragment.Predicate, fragment.ThenExpression, fragment.ElseExpression };
            _listRuleProvider.AlignTo(parameters, iifToken, true);
        }
    }
}
