/*
 * Lays out the parenthesised argument of a FOR XML option, such as the element name in
 * PATH('row'), anchored to the FOR keyword before it. The argument list never breaks, line breaks
 * inside the parentheses are suppressed and the closing parenthesis stays on the same line.
 * Spacing comes from the function-call options.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class XmlForClauseOptionRuleProvider : IRuleProvider<XmlForClauseOption>
    {
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public XmlForClauseOptionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            var itemXmlForClauseOptionProvider = new ParenthesisRuleProvider(
                alignments,
                options,
                options.SpacesAroundFunctionCalls,
                options.SpacesAroundFunctionCallArguments,
                placeClosingParenthesisOnNewLine: false,
                suppressLineBreaks: true);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(
                alignments,
                options,
                ListRuleProvider.NoBreaking(alignments, options),
                itemXmlForClauseOptionProvider);
        }

        public void ProvideFor(XmlForClauseOption fragment)
        {
            // Options without an argument, such as a bare AUTO, have nothing to lay out and get no
            // rules.
            if (fragment.Value != null)
            {
                var token = fragment.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.For);
                _parenthesisedListRuleProvider.AlignListTo(fragment.Value.ToList(), token);
            }
        }
    }
}
