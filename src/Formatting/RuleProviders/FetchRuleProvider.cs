/*
 * Adds layout rules for FETCH cursor statements. It aligns the clauses after the statement's first
 * token and creates a clause breaker. That breaker gets a break at FROM for ABSOLUTE and RELATIVE
 * fetches and a break at INTO when variables are given, and the INTO variable list is aligned to
 * the INTO keyword.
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
    internal class FetchRuleProvider : IRuleProvider<FetchCursorStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;

        public FetchRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _listRuleProvider = new ListRuleProvider(_alignments, options);
            _clauseAlignmentRuleProvider = new ClauseAlignmentRuleProvider(_alignments, options);
        }

        public void ProvideFor(FetchCursorStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            {
                var fetchType = fragment.FetchType;
                // FROM is searched only after the fetch type, and only for ABSOLUTE n or RELATIVE
                // n. Any other orientation, or a FETCH with no fetch type, gets no FROM break.
                if (fetchType != null
                    && (fetchType.Orientation == FetchOrientation.Absolute || fetchType.Orientation == FetchOrientation.Relative))
                {
                    var fromToken = fragment.FetchType
                                            .GetNonWhitespaceTokensAfterFragment()
                                            .FirstTokenOfType(TSqlTokenType.From);
                    breakRule.BreakOn(fromToken);
                }
            }

            // An empty INTO list adds neither the INTO break nor the list alignment.
            if (fragment.IntoVariables.Any())
            {
                // INTO is the first INTO token found before the variables, and it serves both as
                // the break point and as the list's alignment anchor.
                var intoClauseToken = fragment.IntoVariables
                                              .GetNonWhitespaceTokensBeforeFragment()
                                              .FirstTokenOfType(TSqlTokenType.Into);
                breakRule.BreakOn(intoClauseToken);

                _listRuleProvider.AlignTo(fragment.IntoVariables, intoClauseToken, true);
            }
        }
    }
}
