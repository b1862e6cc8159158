/*
 * Sets line breaks for a WAITFOR statement. The wrapped statement is laid out as a parenthesised
 * expression anchored to the WAITFOR keyword, and the clause break rule places the timeout part on
 * its own line.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class WaitForRuleProvider : IRuleProvider<WaitForStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ParenthesisedExpressionRuleProvider _parenthesisedExpressionRuleProvider;

        public WaitForRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _parenthesisedExpressionRuleProvider = new ParenthesisedExpressionRuleProvider(_alignments, options);
        }

        public void ProvideFor(WaitForStatement fragment)
        {
            var rule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            var waitForToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.WaitFor);

            if (fragment.Statement != null)
            {
                _parenthesisedExpressionRuleProvider.AlignTo(fragment.Statement, waitForToken);
            }

            if (fragment.Timeout != null)
            {
                // The break goes before the keyword rather than before the value: it is the
                // nearest non-comment token preceding the timeout expression, checked against
                // TIMEOUT, as in ", TIMEOUT 500".
                var timeoutToken = fragment.Timeout
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType("TIMEOUT");
                rule.BreakOn(timeoutToken);
            }
        }
    }
}
