/*
 * Adds layout rules for CREATE and ALTER SERVICE statements. Both methods apply the DDL collapse
 * setting, create one clause break rule and pass it to DoCommonStatementStuff. That method aligns
 * clauses after the first token, breaks before the ON QUEUE clause and the contract list, and
 * aligns that list. CREATE first adds a break before its AUTHORIZATION owner clause, so that break
 * is registered ahead of the shared ones.
 */
#region using

using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

#endregion

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterServiceRuleProvider
        : IRuleProvider<CreateServiceStatement>, IRuleProvider<AlterServiceStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateAlterServiceRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateServiceStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            if (fragment.Owner != null)
            {
                // Only the single non-comment token in front of the owner is considered, and
                // IfOfType limits the break to AUTHORIZATION.
                var optionStart = fragment.Owner.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Authorization);
                clauseBreaker.BreakOn(optionStart);
            }

            DoCommonStatementStuff(fragment, clauseBreaker);
        }

        public void ProvideFor(AlterServiceStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            DoCommonStatementStuff(fragment, clauseBreaker);
        }

        private void DoCommonStatementStuff(AlterCreateServiceStatementBase fragment, BreakRule clauseBreaker)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // This is the default anchor for the contract list: the statement's first token. It is
            // replaced below when an ON QUEUE clause exists.
            var firstToken = fragment.GetNonWhitespaceTokens().FirstNonComment();

            if (fragment.QueueName != null)
            {
                var startOn = fragment.QueueName.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.On);
                clauseBreaker.BreakOn(startOn);

                // Moving the anchor to ON makes the contract list align under the ON QUEUE clause.
                // For example, in CREATE SERVICE s ON QUEUE q (c1, c2), the list (c1, c2) aligns
                // to ON rather than to CREATE.
                firstToken = startOn;
            }

            if (fragment.ServiceContracts.Any())
            {
                // The break goes on the opening parenthesis around the contracts, while alignment
                // uses whichever anchor was chosen above.
                var startParen = fragment.ServiceContracts.SurroundingParentheses().Start;

                clauseBreaker.BreakOn(startParen);
                _parenthesisedListRuleProvider.AlignListTo(fragment.ServiceContracts, firstToken);
            }
        }
    }
}
