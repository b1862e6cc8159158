/*
 * Adds line breaks for WHILE loops. A body that is not a block statement moves to its own line,
 * and the loop condition gets the subquery collapse setting from the options.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class WhileRuleProvider : IRuleProvider<WhileStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public WhileRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(WhileStatement fragment)
        {
            // For example, in "WHILE @i < 10 SET @i += 1" the SET statement is broken onto a new
            // line, while block bodies get no rule here.
            if (!fragment.Statement.IsBlockStatement())
            {
                _alignments
                    .GetOrCreateAlignmentSet(fragment)
                    .AddBreakRuleForClauses()
                    .BreakOn(fragment.Statement);
            }

            _alignments
                .GetOrCreateAlignmentSet(fragment.Predicate)
                .SetCollapseForSubquery(_options);
        }
    }
}
