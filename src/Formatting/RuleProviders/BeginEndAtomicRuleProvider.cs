/*
 * Lays out the options of a BEGIN ATOMIC block. Each option gets an equals rule, and then the
 * option list is aligned as a parenthesised group to the block's BEGIN token.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class BeginEndAtomicRuleProvider : IRuleProvider<BeginEndAtomicBlockStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public BeginEndAtomicRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisRuleProvider = new ParenthesisRuleProvider(alignments, options);
        }

        public void ProvideFor(BeginEndAtomicBlockStatement fragment)
        {
            foreach (var option in fragment.Options)
            {
                _alignments.AddRuleForEquals(option, _options);
            }

            // The anchor comes from BeginEndRuleProvider.GetAtomicBeginToken. The options are
            // aligned to it only after all their equals rules have been registered above.
            var beginToken = BeginEndRuleProvider.GetAtomicBeginToken(fragment);

            _parenthesisRuleProvider.AlignTo(fragment.Options, beginToken);
        }
    }
}
