/*
 * Sets layout rules for index options. Plain index options and low-priority lock wait options get
 * the shared equals-sign rule. The low-priority wait clause under ONLINE has its parentheses and
 * option list aligned to the ONLINE keyword. Both helper providers are built with default
 * settings.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class IndexOptionRuleProvider : 
        IRuleProvider<IndexOption>,
        IRuleProvider<OnlineIndexOption>,
        IRuleProvider<OnlineIndexLowPriorityLockWaitOption>,
        IRuleProvider<LowPriorityLockWaitOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public IndexOptionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(IndexOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(OnlineIndexLowPriorityLockWaitOption fragment)
        {
            // The ONLINE keyword comes before this fragment, so it is searched among the preceding
            // tokens. The parentheses align to ONLINE, and the inner options align to the
            // fragment's own first token.
            var firstToken = fragment.GetNonWhitespaceTokensBeforeFragment().
                                      FirstIdentifierToken("ONLINE");

            var firstOption = fragment.GetNonWhitespaceTokens().FirstNonComment();
            _parenthesisRuleProvider.AlignTo(fragment, firstToken);
            _parenthesisedListRuleProvider.AlignListTo(fragment.Options, firstOption);
        }

        public void ProvideFor(OnlineIndexOption fragment)
        {
            var firstToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("ONLINE");

            // The single wait option is wrapped in a one-item list so the parenthesised-list
            // provider can align it under ONLINE. When there is no wait option, no rule is added.
            if (fragment.LowPriorityLockWaitOption != null)
                _parenthesisedListRuleProvider.AlignListTo(fragment.LowPriorityLockWaitOption.ToList(),
                                                           firstToken);
        }

        public void ProvideFor(LowPriorityLockWaitOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
