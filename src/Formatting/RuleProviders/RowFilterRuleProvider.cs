/*
 * Adds optional line breaks around a TOP row filter in data-modification statements, each break
 * controlled by its own layout option. The first overload finds the filter's first and last
 * non-comment tokens and passes that range to the second. Callers can also use the second overload
 * directly with any fragment and range. Both breaks go to the clause breaker of the statement's
 * existing alignment set.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class RowFilterRuleProvider
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public RowFilterRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void AddLineBreaksForRowFilter(DataModificationSpecification dataModificationSpecification)
        {
            var topRowFilter = dataModificationSpecification.TopRowFilter;
            if (topRowFilter != null)
            {
                var tokenRange = new TokenRange(
                    topRowFilter.GetNonWhitespaceTokens().FirstNonComment(),
                    topRowFilter.GetNonWhitespaceTokensReversed().FirstNonComment()
                );
                AddLineBreaksForRowFilter(dataModificationSpecification, tokenRange);
            }
        }

        public void AddLineBreaksForRowFilter(TSqlFragment specification, TokenRange filterTokenRange)
        {
            if (_options.NewLineBeforeTopRowFilter)
            {
                // Uses GetAlignmentSet rather than GetOrCreateAlignmentSet, so a set with a
                // breaker named "Clause" must already be registered for the specification.
                _alignments.GetAlignmentSet(specification).GetBreakerWithName("Clause").BreakOn(filterTokenRange.Start);
            }

            if (_options.NewLineAfterTopRowFilter)
            {
                // The break goes on the first non-comment token after the range end, which starts
                // the text following the filter.
                var tokenAfterFilter = specification.GetNonWhitespaceTokensAfterToken(filterTokenRange.End, false).FirstNonComment();
                _alignments.GetAlignmentSet(specification).GetBreakerWithName("Clause").BreakOn(tokenAfterFilter);
            }
        }
    }
}
