/*
 * Aligns the parenthesised message list of a CREATE CONTRACT statement to the statement's CREATE
 * token, and does nothing when the contract lists no messages.
 */
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateContractRuleProvider : IRuleProvider<CreateContractStatement>
    {
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateContractRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(alignments, options);
        }

        public void ProvideFor(CreateContractStatement fragment)
        {
            // No alignment rule is added for a contract without messages.
            if (fragment.Messages.Any())
            {
                // The variable named openingParen holds the CREATE token, which is the anchor for
                // the message list.
                var openingParen = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Create);
                _parenthesisedListRuleProvider.AlignListTo(fragment.Messages, openingParen);
            }
        }
    }
}
