/*
 * Sets spacing in an IDENTITY column option. The gap after the IDENTITY keyword is set only when
 * the data-type spacing option is on. The token after the seed and increment list's closing
 * parenthesis is always spaced when that parenthesis exists.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class IdentityOptionsRuleProvider : IRuleProvider<IdentityOptions>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public IdentityOptionsRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(IdentityOptions fragment)
        {
            if (_options.SpaceBetweenDataTypeAndParameters)
            {
                // The whitespace setting is placed on the IDENTITY keyword itself, which matches
                // "IDENTITY (1, 1)" against "IDENTITY(1, 1)".
                var identityToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Identity);

                _alignments.GetOrCreateAlignmentSet(identityToken).SetWhitespace(0, false, true, false);
            }

            // Like a data type's parameters, the seed and increment keep a space after ")".
            var rightParenthesis = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.RightParenthesis);
            // The right parenthesis may be missing when IDENTITY is written without a seed and
            // increment. In that case nothing is set.
            if (rightParenthesis != null)
            {
                _alignments.GetOrCreateAlignmentSet(rightParenthesis).SetWhitespace(0, false, true, false);
            }
        }
    }
}
