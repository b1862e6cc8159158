/*
 * Sets layout rules for query optimizer hints. One parenthesised-list provider, configured so that
 * neither its list nor its parentheses break, is shared by every hint kind. Each ProvideFor finds
 * the hint's leading keyword token and aligns the hint's list to it. IndexTableHint is handled
 * only when the fragment stack shows a TableHintsOptimizerHint as its parent.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class OptimizerHintRuleProvider : IRuleProvider<OptimizerHint>,
                                            IRuleProvider<OptimizeForOptimizerHint>,
                                            IRuleProvider<UseHintList>,
                                            IRuleProvider<TableHintsOptimizerHint>,
                                            IRuleProvider<IndexTableHint>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public OptimizerHintRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options, ListRuleProvider.NoBreaking(_alignments, _options), ParenthesisRuleProvider.NoBreaking(_alignments, _options));
        }

        public void ProvideFor(OptimizerHint fragment)
        {
            var relevantTokens = fragment.GetNonWhitespaceTokens();

            // Every equals sign in the hint gets an equals rule, so a hint with two assignments
            // gets two rules.
            foreach (var token in relevantTokens.AllOfType(TSqlTokenType.EqualsSign))
            {
                _alignments.AddRuleForEquals(token, _options);
            }
        }

        public void ProvideFor(OptimizeForOptimizerHint fragment)
        {
            var optimizeToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("OPTIMIZE");

            // OPTIMIZE FOR UNKNOWN has no value pairs, so list alignment happens only when pairs
            // exist.
            if (!fragment.IsForUnknown)
            {
                _parenthesisedListRuleProvider.AlignListTo(fragment.Pairs, optimizeToken);
            }
        }

        public void ProvideFor(UseHintList fragment)
        {
            var openToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Use);

            if (fragment.Hints.Any())
            {
                _parenthesisedListRuleProvider.AlignListTo(fragment.Hints, openToken);
            }
        }

        public void ProvideFor(TableHintsOptimizerHint fragment)
        {
            var openToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Table);
            // The object name and the table hints are combined into one list, so both align to the
            // TABLE token.
            var tableHints = fragment.ObjectName.ToList().Union<TSqlFragment>(fragment.TableHints);
            _parenthesisedListRuleProvider.AlignListTo(tableHints, openToken);
        }

        public void ProvideFor(IndexTableHint fragment)
        {
            // Index values are aligned to the TABLE token of the enclosing hint, which lines them
            // up with that hint's list. Index hints with any other parent get no rules from this
            // method.
            if (_alignments.FragmentStack.Parent is TableHintsOptimizerHint parent)
            {
                var tableToken = parent.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Table);
                if (fragment.IndexValues.Any())
                {
                    _parenthesisedListRuleProvider.AlignListTo(fragment.IndexValues, tableToken);
                }
            }
        }
    }
}
