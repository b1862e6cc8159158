/*
 * Lays out ALTER RESOURCE GOVERNOR only for the CLASSIFIER_FUNCTION form; other commands get no
 * rules. For that form it finds WITH and, after it, the first equals sign and the first opening
 * and closing parentheses. It then adds an equals-sign rule and aligns the parenthesised part
 * relative to WITH.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class AlterResourceGovernorRuleProvider : IRuleProvider<AlterResourceGovernorStatement>
    {
        private readonly AlignmentSets _alignments;

        private readonly LayoutOptions _options;

        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public AlterResourceGovernorRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisRuleProvider = new ParenthesisRuleProvider(
                _alignments,
                _options
            );
        }

        public void ProvideFor(AlterResourceGovernorStatement fragment)
        {
            if (fragment.Command == AlterResourceGovernorCommandType.ClassifierFunction)
            {
                AlignWithClause(fragment);
            }
        }

        private void AlignWithClause(AlterResourceGovernorStatement fragment)
        {
            // All three later lookups read only the tokens after WITH, and each one takes the
            // first match. For example, in WITH (CLASSIFIER_FUNCTION = dbo.f), the parentheses
            // found are the ones around the option.
            var withToken = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.With);
            var functionToken = fragment
                .GetNonWhitespaceTokensAfterToken(withToken, false)
                .FirstTokenOfType(TSqlTokenType.EqualsSign);
            var openingParenToken = fragment
                .GetNonWhitespaceTokensAfterToken(withToken, false)
                .FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            var closingParenToken = fragment
                .GetNonWhitespaceTokensAfterToken(withToken, false)
                .FirstTokenOfType(TSqlTokenType.RightParenthesis);
            // The equals-sign rule is keyed on the token itself rather than on a fragment.
            _alignments.AddRuleForEquals(functionToken, _options);
            _parenthesisRuleProvider.AlignTo(
                openingParenToken,
                closingParenToken,
                fragment,
                withToken
            );
        }
    }
}
