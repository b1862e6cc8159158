/*
 * Sets layout rules for CREATE QUEUE and ALTER QUEUE statements and for their single options. Both
 * statement kinds go through ProvideForCommonQueue, which aligns clauses after the first token,
 * breaks before WITH and lays the options out as a list. Inside that list, the activation options
 * are gathered into one parenthesised item. CREATE QUEUE also breaks before its ON filegroup
 * clause. Each QueueOption gets an equals-alignment rule, and POISON_MESSAGE_HANDLING also gets
 * its parentheses aligned.
 */
using System.Collections.Generic;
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
    internal class CreateAlterQueueRuleProvider :
        IRuleProvider<CreateQueueStatement>,
        IRuleProvider<AlterQueueStatement>,
        IRuleProvider<QueueOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public CreateAlterQueueRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider =
                ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateQueueStatement fragment)
        {
            ProvideForCommonQueue(fragment);

            // The DDL collapse setting and the ON break are only applied when a filegroup clause
            // exists.
            if (fragment.OnFileGroup != null)
            {
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
                alignmentSet.SetCollapseForDdl(_options);

                var breakRule = alignmentSet.AddBreakRuleForClauses();

                // ON is taken as the token just before the filegroup, skipping comments.
                var firstOnToken = fragment.OnFileGroup
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.On);

                breakRule.BreakOn(firstOnToken);
            }
        }

        public void ProvideFor(AlterQueueStatement fragment)
        {
            ProvideForCommonQueue(fragment);
        }

        public void ProvideFor(QueueOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);

            // POISON_MESSAGE_HANDLING (STATUS = ON) has its own parentheses. Its first "(" and
            // last ")" are aligned under the option keyword.
            if (fragment.OptionKind == QueueOptionKind.PoisonMessageHandlingStatus)
            {
                var optionToken = fragment.GetNonWhitespaceTokens()
                    .FirstIdentifierToken("POISON_MESSAGE_HANDLING");

                var openingToken = fragment.GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.LeftParenthesis);

                var closingToken = fragment.GetNonWhitespaceTokensReversed()
                    .FirstTokenOfType(TSqlTokenType.RightParenthesis);

                _parenthesisRuleProvider.AlignTo(openingToken, closingToken, fragment, optionToken);
            }
        }

        private void ProvideForCommonQueue(QueueStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            if (fragment.QueueOptions.Any())
            {
                // This reuses the same alignment set as the clause provider and the ON break in
                // ProvideFor(CreateQueueStatement), keyed by the statement fragment.
                var breakRule =
                    _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

                var withToken =
                    fragment.QueueOptions
                        .GetNonWhitespaceTokensBeforeFragment()
                        .FirstTokenOfType(TSqlTokenType.With);

                breakRule.BreakOn(withToken);

                // ACTIVATION (STATUS = ON, PROCEDURE_NAME = p, ...) parses into several separate
                // QueueOptions. They are split off here so the outer list sees the whole group as
                // one item.
                var activationOptions = fragment.QueueOptions.Where(IsActivationOption).ToList();
                List<TSqlFragment> nonActivationOptions =
                    fragment.QueueOptions.OfType<TSqlFragment>().Except(activationOptions).ToList();

                if (activationOptions.Any())
                {
                    var firstIdentifierToken = activationOptions.GetNonWhitespaceTokensBeforeFragment()
                        .FirstIdentifierToken("ACTIVATION");

                    // One fragment starting at the ACTIVATION keyword covers the whole group when
                    // it goes into the outer list.
                    var activationFragment = activationOptions.AsFakeFragmentWithStart(firstIdentifierToken);

                    // Inside the group, the options are aligned as a parenthesised list under
                    // ACTIVATION.
                    _parenthesisedListRuleProvider.AlignListTo(activationOptions, firstIdentifierToken);

                    nonActivationOptions.Add(activationFragment);

                    // The group was appended at the end, so a sort by StartOffset moves it back to
                    // its place in the source. In "WITH STATUS = ON, ACTIVATION (...), RETENTION =
                    // OFF" it goes back between STATUS and RETENTION.
                    nonActivationOptions =
                        nonActivationOptions.OrderBy(x => x.StartOffset).ToList();
                }

                // The list is aligned to WITH, with activation as one entry and the other options
                // as their own entries.
                _listRuleProvider.AlignTo(nonActivationOptions, withToken, true);
            }
        }

        /// <summary>
        /// These five kinds are the options written inside ACTIVATION (...); any other kind is a
        /// top-level queue option.
        /// </summary>
        private static bool IsActivationOption(QueueOption queueOption)
        {
            switch (queueOption.OptionKind)
            {
                case QueueOptionKind.ActivationStatus:
                case QueueOptionKind.ActivationProcedureName:
                case QueueOptionKind.ActivationMaxQueueReaders:
                case QueueOptionKind.ActivationExecuteAs:
                case QueueOptionKind.ActivationDrop:
                    return true;
            }

            return false;
        }
    }
}
