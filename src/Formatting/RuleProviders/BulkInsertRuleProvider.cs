/*
 * Registers layout rules for BULK INSERT statements and their WITH options by attaching break,
 * alignment and whitespace rules to alignment sets taken from the shared AlignmentSets. The
 * statement handler breaks before FROM and WITH and passes the option list to a list provider. The
 * option handlers either add equals-sign rules or align an ORDER column list. The helper providers
 * are built once in the constructor and share the same alignment sets and options.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class BulkInsertRuleProvider : IRuleProvider<BulkInsertStatement>, 
        IRuleProvider<BulkInsertOption>, 
        IRuleProvider<OrderBulkInsertOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _orderParenthesisedListRuleProvider;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public BulkInsertRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = new ClauseAlignmentRuleProvider(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);

            // The ORDER column list has its own parenthesis rules. The opening parenthesis never
            // breaks from the ORDER line and is aligned to the statement, and the closing
            // parenthesis goes on its own line.
            var parenthesisRuleProvider = new ParenthesisRuleProvider(
                _alignments,
                _options,
                openingParenthesisBreakType: BreakType.Never,
                openingParenthesisAlignment: ClauseAlignment.ToStatement,
                placeClosingParenthesisOnNewLine: true
            );
            _orderParenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options,
                parenthesisRuleProvider: parenthesisRuleProvider);
        }

        public void ProvideFor(BulkInsertStatement fragment)
        {
            var alignSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignSet.SetCollapseForDml(_options);
            var breakStatement = alignSet.AddBreakRuleForClauses();

            // Takes the first non-comment token before the FROM clause fragment and keeps it only
            // when it is the FROM keyword, so the break is placed on FROM rather than on the table
            // reference.
            var fromToken = TSqlTokenHelpers.IfOfType(TSqlTokenHelpers.FirstNonComment(
                fragment.From.GetNonWhitespaceTokensBeforeFragment()), TSqlTokenType.From);
            breakStatement.BreakOn(fromToken);

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // A WITH keyword exists only when there are options, so a statement without options
            // gets no WITH break and no list alignment.
            if (fragment.Options.Any())
            {
                var optionWithKeyword = fragment.Options.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.With);
                breakStatement.BreakOn(optionWithKeyword);
                _parenthesisedListRuleProvider.AlignListTo(fragment.Options, optionWithKeyword);
            }
        }

        public void ProvideFor(BulkInsertOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(OrderBulkInsertOption fragment)
        {
            // The ORDER keyword is both the token whose whitespace is set and the anchor the
            // column list is aligned to.
            var orderByToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Order);
            _alignments.GetOrCreateAlignmentSet(orderByToken).SetWhitespace(0, false, true, false);
            _orderParenthesisedListRuleProvider.AlignListTo(
                fragment.Columns, orderByToken);
        }
    }
}
