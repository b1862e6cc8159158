/*
 * Builds layout rules for CREATE and ALTER ENDPOINT statements and for the name = value options
 * inside them. For the statement it creates a collapsible DDL alignment set with a clause break
 * rule. It then adds break points only for the parts present: STATE with its equals sign, AS when
 * protocol options exist, and FOR when an endpoint type is set. Protocol option parentheses align
 * to the CREATE or ALTER keyword. Payload options align as a list to FOR, or, when there are none,
 * the final parentheses align to CREATE or ALTER. Each protocol and payload option separately gets
 * an equals-sign alignment rule.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    // CREATE ENDPOINT / ALTER ENDPOINT              AlterCreateEndpointStatementBase/EndpointProtocolOption/PayloadOption
    // ------------------------------------------------------------------------------------
    // Rules created from this RuleProvider:
    //
    // Alignment Set #1       AlterCreateEndpointStatementBase
    //   Rules:
    //      (rule created in?) - collapse if doesn't fit onto one line
    //      (AllRules)         - clauses on single line
    //      (  in clause)      - state, AS and FOR break as clauses
    //      (   in _alignment.AddRuleForEquals)        -- = sign
    //      (  in _parenthesisedListRuleProvider.AlignListTo)      - payload options aligned to the FOR keyword
    //      (  in _parenthesisRuleProvider.AlignTo)                - parentheses aligned to the CREATE/ALTER keyword
    //      
    // Alignment Set #2       EndpointProtocolOption, PayloadOption - = sign
    
    internal class CreateAlterEndpointRuleProvider
        : IRuleProvider<AlterCreateEndpointStatementBase>, IRuleProvider<EndpointProtocolOption>, IRuleProvider<PayloadOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        /// <summary>
        /// All three helpers receive the same alignment sets and options that this provider was
        /// given.
        /// </summary>
        public CreateAlterEndpointRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(alignments, options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        /// <summary>
        /// For CREATE ENDPOINT Ep STATE = STARTED AS TCP (LISTENER_PORT = 4022) FOR SERVICE_BROKER
        /// (AUTHENTICATION = WINDOWS), the clause rule breaks before STATE, AS and FOR.
        /// </summary>
        public void ProvideFor(AlterCreateEndpointStatementBase fragment) // Alter/Create End Point
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var clauseRule = alignmentSet.AddBreakRuleForClauses();
            // Anchor for both the protocol option parentheses and the trailing parentheses, taken
            // from the first CREATE or ALTER token.
            var createOrAlterToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Create, TSqlTokenType.Alter);
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            if (fragment.State != EndpointState.NotSpecified)
            {
                var stateToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("STATE");
                clauseRule.BreakOn(stateToken);
                // Searching only after STATE picks the equals sign that follows it, as in STATE =
                // STARTED.
                var stateAssignToken = fragment.GetNonWhitespaceTokensAfterToken(stateToken)
                    .FirstTokenOfType(TSqlTokenType.EqualsSign);
                _alignments.AddRuleForEquals(stateAssignToken, _options);
            }

            if (fragment.ProtocolOptions.Any())
            {
                // If you've got a protocol option, break on "AS"
                var asToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.As);
                clauseRule.BreakOn(asToken);
                // Align the parenthesis
                _parenthesisRuleProvider.AlignTo(fragment.ProtocolOptions, createOrAlterToken);
            }

            // Only when an endpoint type is set is the FOR token looked up and broken on.
            if (fragment.EndpointType != EndpointType.NotSpecified)
            {
                var forToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.For);
                clauseRule.BreakOn(forToken);
                // Endpoint has payload options
                if (fragment.PayloadOptions.Any())
                {
                    // Payload options are aligned relative to the FOR token rather than to the
                    // CREATE/ALTER anchor used for protocol options.
                    _parenthesisedListRuleProvider.AlignListTo(fragment.PayloadOptions, forToken);
                }
                else
                {
                    // No payload options
                    var range = fragment.FinalParentheses();
                    // The start and end of the range returned by FinalParentheses are aligned
                    // against the CREATE/ALTER token, the same anchor used for the protocol option
                    // parentheses.
                    _parenthesisRuleProvider.AlignTo(range.Start, range.End, fragment, createOrAlterToken);
                }
            }
        }


        public void ProvideFor(EndpointProtocolOption fragment)
        {
            // Runs once per option, so each protocol option's equals sign gets its own rule,
            // separate from the statement-level STATE rule.
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(PayloadOption fragment)
        {
            // Same per-option equals rule as for protocol options, applied here to each payload
            // option.
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
