/*
 * Adds layout rules for five Service Broker statements: conversation timers, dialog starts,
 * conversation ends, conversation-group fetches and message sends. Each handler first gets the
 * fragment's alignment set and creates one clause-break rule on it. It then finds the keyword
 * token in front of each clause that is present and passes it to that rule. List and parenthesis
 * alignment is handed to helper providers, built once in the constructor on the same AlignmentSets
 * and LayoutOptions, so their rules land in the same sets as the rules added here.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Collections.Generic;
using System.Linq;

namespace Format.Engine.Formatting.RuleProviders
{
    class ServiceBrokerRuleProvider :
        IRuleProvider<BeginConversationTimerStatement>,
        IRuleProvider<BeginDialogStatement>,
        IRuleProvider<EndConversationStatement>,
        IRuleProvider<GetConversationGroupStatement>,
        IRuleProvider<SendStatement>
    {
        readonly AlignmentSets _alignments;
        /// <summary>
        /// Built with the DDL factory, so every statement handled here aligns its clauses the DDL
        /// way rather than the query way.
        /// </summary>
        readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        readonly ListRuleProvider _listRuleProvider;
        readonly LayoutOptions _options;
        readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        /// <summary>
        /// The helpers receive the same alignments and options instances, so anything they add is
        /// seen by the caller's later lookups.
        /// </summary>
        public ServiceBrokerRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(BeginConversationTimerStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            // Of the five handlers, only the timer statement has the DDL collapse setting applied.
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaks = alignmentSet.AddBreakRuleForClauses();

            // The BEGIN token is the anchor that the parenthesised conversation handle is aligned
            // to.
            var beginConversationTimerToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Begin);
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            _parenthesisRuleProvider.AlignTo(fragment.Handle, beginConversationTimerToken);

            // TIMEOUT is matched by identifier text among the tokens in front of the timeout
            // expression, and the break goes before it.
            var timeoutToken = fragment.Timeout
                .GetNonWhitespaceTokensBeforeFragment()
                .FirstIdentifierToken("TIMEOUT");
            clauseBreaks.BreakOn(timeoutToken);

            // Only the nearest non-comment token in front of the expression is tested; in "TIMEOUT
            // = 60" that is "=", so it is kept, while any other token is rejected by the type
            // check.
            var firstEqualsTokenInTimeout = fragment.Timeout
                .GetNonWhitespaceTokensBeforeFragment()
                .FirstNonComment()
                .IfOfType(TSqlTokenType.EqualsSign);
            _alignments
                .AddRuleForEquals(firstEqualsTokenInTimeout, _options);
        }
        /// <summary>
        /// FROM SERVICE and TO SERVICE are required parts of the statement, so their breaks are
        /// added unconditionally, while the instance, contract and options clauses are checked
        /// first.
        /// </summary>
        public void ProvideFor(BeginDialogStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var clauseBreaks = alignmentSet.AddBreakRuleForClauses();

            var beginToken = fragment
                .GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Begin);
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var fromToken = fragment.InitiatorServiceName
                .GetNonWhitespaceTokensBeforeFragment()
                .FirstTokenOfType(TSqlTokenType.From);
            var toToken = fragment.TargetServiceName
                .GetNonWhitespaceTokensBeforeFragment()
                .FirstTokenOfType(TSqlTokenType.To);
            clauseBreaks.BreakOn(fromToken);
            clauseBreaks.BreakOn(toToken);

            // With an instance spec, the target service name and the instance spec are aligned as
            // a two-item list under BEGIN, so both sit at the same column.
            if (fragment.InstanceSpec != null)
            {
                _listRuleProvider.AlignTo(
                    new TSqlFragment[]
                    {
                        fragment.TargetServiceName,
                        fragment.InstanceSpec
                    },
                    beginToken,
                    true);
            }

            if (fragment.ContractName != null)
            {
                var onToken = fragment.ContractName
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.On);
                clauseBreaks.BreakOn(onToken);
            }

            // WITH is looked up in front of the whole options list, and the options are then
            // aligned as a list under that WITH token.
            if (fragment.Options.Any())
            {
                var firstToken = fragment.Options
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.With);

                clauseBreaks.BreakOn(firstToken);

                foreach (var option in fragment.Options)
                {
                    // Each option gets its own equals rule, so a value such as "LIFETIME = 60" is
                    // laid out by the shared equals handling.
                    _alignments.AddRuleForEquals(option, _options);
                }

                _listRuleProvider.AlignTo(fragment.Options, firstToken, true);
            }
        }
        public void ProvideFor(EndConversationStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var clauseBreaks = alignmentSet.AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // Nothing beyond clause alignment is added when WithCleanup is true; otherwise WITH
            // gets a break if found, and every "=" anywhere in the statement gets an equals rule.
            if (!fragment.WithCleanup)
            {
                var firstToken = fragment.GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.With);
                // The null check covers statements that have no WITH clause at all.
                if (firstToken != null)
                {
                    clauseBreaks.BreakOn(firstToken);
                }

                foreach (var equalToken in fragment.GetNonWhitespaceTokens().AllOfType(TSqlTokenType.EqualsSign))
                {
                    _alignments.AddRuleForEquals(equalToken, _options);
                }
            }
        }
        public void ProvideFor(GetConversationGroupStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var clauseBreaks = alignmentSet.AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // FROM must be the nearest non-comment token in front of the queue name, or the type
            // check rejects it.
            var fromToken = fragment.Queue.GetNonWhitespaceTokensBeforeFragment()
                .FirstNonComment()
                .IfOfType(TSqlTokenType.From);
            clauseBreaks.BreakOn(fromToken);
        }
        public void ProvideFor(SendStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var clauseBreaks = alignmentSet.AddBreakRuleForClauses();

            // SEND is matched by identifier text rather than by a token type.
            var sendToken = fragment.GetNonWhitespaceTokens()
                .FirstIdentifierToken("SEND");
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // Handles wrapped in parentheses use a parenthesised-list provider, created fresh on
            // each call; bare handles use the shared list provider, both anchored at SEND.
            if (IsParenthesisedList(fragment.ConversationHandles))
            {
                var parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
                parenthesisedListRuleProvider.AlignListTo(fragment.ConversationHandles, sendToken);
            }
            else
            {
                _listRuleProvider.AlignTo(
                    fragment.ConversationHandles,
                    sendToken,
                    true);
            }

            if (fragment.MessageTypeName != null)
            {
                var messageToken = fragment.MessageTypeName
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstIdentifierToken("MESSAGE");
                clauseBreaks.BreakOn(messageToken);
            }

            // The break is placed on the opening parenthesis that surrounds the message body, not
            // on the body expression itself.
            if (fragment.MessageBody != null)
            {
                var firstToken = fragment.MessageBody.SurroundingParentheses().Start;
                clauseBreaks.BreakOn(firstToken);
            }
        }

        static bool IsParenthesisedList(IList<ScalarExpression> conversationHandles)
        {
            var openingParenthesis = conversationHandles
                .GetNonWhitespaceTokensBeforeFragment()
                .FirstNonComment()
                .IfOfType(TSqlTokenType.LeftParenthesis);
            var closingParenthesis = conversationHandles
                .GetNonWhitespaceTokensAfterFragment()
                .FirstNonComment()
                .IfOfType(TSqlTokenType.RightParenthesis);
            return openingParenthesis != null && closingParenthesis != null;
        }
    }
}
