/*
 * Sets layout rules for OVER clauses of window functions. The OVER token gets zero whitespace, and
 * the whole clause gets a collapse setting and a break rule. GetClauses yields the PARTITION BY,
 * ORDER BY and window-frame parts, which are sorted by offset. Every part after the first breaks
 * and aligns under the first token inside the parentheses. Partition expressions are also aligned
 * as a list under the PARTITION keyword.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class OverClauseRuleProvider : IRuleProvider<OverClause>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public OverClauseRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            // The parentheses do not break, so an OVER clause with contents keeps its opening
            // parenthesis next to OVER.
            _parenthesisRuleProvider = ParenthesisRuleProvider.NoBreaking(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = new ClauseAlignmentRuleProvider(_alignments, _options);
        }

        public void ProvideFor(OverClause fragment)
        {
            // Collapse is set on the clause as a whole, while the OVER token gets zero
            // whitespace.
            _alignments.GetOrCreateAlignmentSet(fragment).SetCollapseForSubquery(_options);
            var overToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Over);
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(overToken);

            alignmentSet.SetWhitespace(0);
            _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(_options.FirstListItemBreakType);

            // GetClauses yields ORDER BY before the partitions, so sorting by offset is needed.
            // For example, OVER (PARTITION BY a ORDER BY b) becomes the partitions first and ORDER
            // BY second.
            var clauses = GetClauses(fragment).OrderBy(clause => clause.StartOffset).ToList();

            // For an empty OVER (), only the whitespace, collapse and break settings above apply.
            if (clauses.Any())
            {
                _parenthesisRuleProvider.AlignTo(clauses, overToken);

                var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

                // This anchor is the first non-comment token after the opening parenthesis, such
                // as PARTITION in the example above.
                var openToken =
                    fragment.GetNonWhitespaceTokensAfterToken(fragment.ContainingParentheses().Start, false).FirstNonComment();
                // The first clause is skipped so that it stays directly after the parenthesis.
                // Each later clause breaks and is aligned under that anchor.
                foreach (var clause in clauses.Skip(1))
                {
                    breakRule.BreakOn(clause);
                    _clauseAlignmentRuleProvider.AlignTo(clause, openToken);
                }

                if (fragment.Partitions.Any())
                {
                    var partitionToken = fragment.Partitions.GetNonWhitespaceTokensBeforeFragment().FirstIdentifierToken("PARTITION");
                    // The partition expressions align under PARTITION; the break before the first
                    // one follows the first-list-item option.
                    _listRuleProvider.AlignTo(fragment.Partitions, partitionToken);
                }
            }
        }

        private static IEnumerable<TSqlFragment> GetClauses(OverClause fragment)
        {
            if (fragment.OrderByClause != null)
            {
                yield return fragment.OrderByClause;
            }

            if (fragment.Partitions.Any())
            {
                // The partition expressions have no single fragment of their own, so their token
                // range is wrapped as a fragment. That lets the range take part in sorting and
                // break rules.
                yield return fragment.Partitions.AsTokenRange().AsFakeFragment(fragment.ScriptTokenStream);
            }

            if (fragment.WindowFrameClause != null)
            {
                yield return fragment.WindowFrameClause;
            }
        }
    }
}
