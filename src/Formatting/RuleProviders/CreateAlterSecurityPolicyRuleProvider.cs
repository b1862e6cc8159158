/*
 * Lays out CREATE and ALTER SECURITY POLICY statements. The statement handler applies the shared
 * fragment rules, collapses according to the DDL options and adds the clause break rule. It then
 * handles each predicate action and each policy option itself: first with the shared fragment
 * provider, then with this class's own handler. Those handlers find the enclosing policy statement
 * on the fragment stack and fetch its breaker named "Clause" with GetAlignmentSet rather than
 * GetOrCreate, so they rely on the statement's set and rule being created first. Actions break at
 * their first token and align under the statement. Options break at the WITH before them and align
 * to it inside parentheses.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal partial class CreateAlterSecurityPolicyRuleProvider :
        IRuleProvider<SecurityPolicyStatement>,
        IRuleProvider<SecurityPredicateAction>,
        IRuleProvider<SecurityPolicyOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        /// <summary>
        /// Applies the generic fragment rules; it runs before each specialised handler here.
        /// </summary>
        private readonly FragmentRuleProvider _fragmentRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterSecurityPolicyRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _fragmentRuleProvider = new FragmentRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(SecurityPolicyStatement fragment)
        {
            _fragmentRuleProvider.ProvideFor(fragment);
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);

            // The returned rule is not kept; the child handlers fetch the set's breaker named
            // "Clause" instead.
            alignmentSet.AddBreakRuleForClauses();

            // Children are handled inside this call, after the break rule exists, so their lookups
            // of the statement's alignment set succeed.
            foreach (var securityPredicateAction in fragment.SecurityPredicateActions)
            {
                _fragmentRuleProvider.ProvideFor(securityPredicateAction);
                ProvideFor(securityPredicateAction);
            }

            foreach (var securityPolicyOption in fragment.SecurityPolicyOptions)
            {
                _fragmentRuleProvider.ProvideFor(securityPolicyOption);
                ProvideFor(securityPolicyOption);
            }
        }

        public void ProvideFor(SecurityPredicateAction fragment)
        {
            // Like an option, the action belongs to an enclosing security policy statement on the
            // fragment stack; finding none throws.
            var parentFragment = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(SecurityPolicyStatement));
            var clauseBreakRule = _alignments.GetAlignmentSet(parentFragment).GetBreakerWithName("Clause");

            // The fix-up starts the action at its ADD, ALTER or DROP keyword, so each action
            // breaks there and lines up under the statement's first token.
            var actionToken = fragment.GetNonWhitespaceTokens().FirstNonComment();
            clauseBreakRule.BreakOn(actionToken);
            _clauseAlignmentRuleProvider.AlignTo(fragment, parentFragment.GetNonWhitespaceTokens().FirstNonComment());

            // The walk does not reach the action's children, so the function call is laid out
            // here; a DROP has none.
            if (fragment.FunctionCall != null)
            {
                _fragmentRuleProvider.ProvideFor(fragment.FunctionCall);
                new FunctionCallRuleProvider(_alignments, _options).ProvideFor(fragment.FunctionCall);
            }

            // ON before the target gets a space on each side, even after the call's closing
            // parenthesis.
            var onToken = fragment.TargetObjectName.GetNonWhitespaceTokensBeforeFragment()
                                  .FirstNonComment()
                                  .IfOfType(TSqlTokenType.On);
            _alignments.GetOrCreateAlignmentSet(onToken).SetWhitespace(new BeforeAndAfter(true));
        }

        public void ProvideFor(SecurityPolicyOption fragment)
        {
            // Same parent lookup as for actions; it throws when no policy statement encloses the
            // option.
            var parentFragment = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(SecurityPolicyStatement));
            var clauseBreakRule = _alignments.GetAlignmentSet(parentFragment).GetBreakerWithName("Clause");

            _alignments.AddRuleForEquals(fragment, _options);

            // The first WITH among the tokens before the option serves both as the clause break
            // and as the anchor for the option's parentheses.
            var withToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                                    .FirstTokenOfType(TSqlTokenType.With);
            clauseBreakRule.BreakOn(withToken);

            // A new parenthesis provider is created for each option, using the same alignment sets
            // and options.
            var parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            parenthesisRuleProvider.AlignTo(fragment, withToken);
        }
    }
}
