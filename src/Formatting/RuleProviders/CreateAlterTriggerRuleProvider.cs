/*
 * Registers line-break and alignment rules for a trigger definition. A single clause break rule on
 * the fragment's alignment set breaks before each clause it finds in the token stream: ON, the
 * trigger-type keyword (FOR, AFTER or INSTEAD), NOT FOR REPLICATION, WITH, AS, and the first token
 * of the trigger body. Trigger options are aligned as a list against the leading CREATE or ALTER
 * token through the list rule provider. Two helpers locate AS and the trigger-type keyword by
 * searching only part of the token stream, before or after a child fragment.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterTriggerRuleProvider : IRuleProvider<TriggerStatementBody>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ListRuleProvider _listRuleProvider;

        public CreateAlterTriggerRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(TriggerStatementBody fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);

            var breakRule = alignmentSet.AddBreakRuleForClauses();
            // This CREATE or ALTER token is never a break point; it is only the anchor that the
            // option list aligns to.
            var triggerOnToken = FragmentHelpers.GetNonWhitespaceTokens(fragment).FirstTokenOfType(TSqlTokenType.Create, TSqlTokenType.Alter);
            var onToken = FragmentHelpers.GetNonWhitespaceTokens(fragment).FirstTokenOfType(TSqlTokenType.On);

            breakRule.BreakOn(onToken);

            var triggerTypeToken = GetTriggerTypeToken(fragment);
            breakRule.BreakOn(triggerTypeToken);

            // The NOT of NOT FOR REPLICATION is taken as the first NOT token in the whole
            // fragment, and it is searched for only when the flag is set.
            if (fragment.IsNotForReplication)
            {
                var replicationToken = FragmentHelpers.GetNonWhitespaceTokens(fragment).FirstTokenOfType(TSqlTokenType.Not);
                breakRule.BreakOn(replicationToken);
            }

            if (fragment.Options.Any())
            {
                // Searching only the tokens before the options list finds the WITH that introduces
                // the options.
                var withToken = FragmentHelpers.GetNonWhitespaceTokensBeforeFragment(fragment.Options).FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(withToken);
                _listRuleProvider.AlignTo(fragment.Options, triggerOnToken, true);
            }

            var asToken = GetAsToken(fragment);
            breakRule.BreakOn(asToken);

            // The search starts at the AS token and skips comments, so a comment after AS does not
            // receive the break meant for the body's first statement.
            var firstStatementToken = FragmentHelpers.GetNonWhitespaceTokensAfterToken(fragment, asToken, false)
                .FirstNonComment();
            breakRule.BreakOn(firstStatementToken);
        }

        /// <summary>
        /// With options present, AS is searched after the options list; otherwise the first AS
        /// anywhere in the fragment is used.
        /// </summary>
        private static TSqlParserToken GetAsToken(TriggerStatementBody fragment)
        {
            return fragment.Options.Any()
                ? FragmentHelpers.GetNonWhitespaceTokensAfterFragment(fragment.Options).FirstTokenOfType(TSqlTokenType.As)
                : FragmentHelpers.GetNonWhitespaceTokens(fragment).FirstTokenOfType(TSqlTokenType.As);
        }

        /// <summary>
        /// Searches the tokens before the trigger actions. FOR is matched by token type, while
        /// AFTER and INSTEAD are matched as identifier tokens by their text. Any other trigger type
        /// gives null, which ProvideFor passes straight to BreakOn.
        /// </summary>
        private static TSqlParserToken GetTriggerTypeToken(TriggerStatementBody fragment)
        {
            switch (fragment.TriggerType)
            {
                case TriggerType.For:
                    return FragmentHelpers.GetNonWhitespaceTokensBeforeFragment(fragment.TriggerActions)
                        .FirstTokenOfType(TSqlTokenType.For);
                case TriggerType.After:
                    return FragmentHelpers.GetNonWhitespaceTokensBeforeFragment(fragment.TriggerActions)
                        .FirstIdentifierToken("AFTER");
                case TriggerType.InsteadOf:
                    return FragmentHelpers.GetNonWhitespaceTokensBeforeFragment(fragment.TriggerActions)
                        .FirstIdentifierToken("INSTEAD");
            }

            return null;
        }
    }
}
