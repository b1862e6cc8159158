/*
 * Sets line breaks and alignment for DROP statements. Lists of objects, databases or index clauses
 * align to the DROP keyword, but only when they hold more than one item. DROP INDEX creates a
 * clause break rule on the statement's set. Each DropIndexClause then looks that rule up by the
 * name "Clause", so the statement has to be handled before its clauses. Trigger, assembly, event
 * notification and signature drops each request a clause break rule and break before ON, WITH or
 * BY.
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
    internal class DropStatementRuleProvider : IRuleProvider<DropObjectsStatement>,
                                               IRuleProvider<DropDatabaseStatement>,
                                               IRuleProvider<DropIndexStatement>,
                                               IRuleProvider<DropIndexClause>,
                                               IRuleProvider<DropTriggerStatement>,
                                               IRuleProvider<DropAssemblyStatement>,
                                               IRuleProvider<DropEventNotificationStatement>,
                                               IRuleProvider<DropSignatureStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        /// <summary>
        /// SimpleWrap makes WITH index options wrap instead of taking the default list breaks.
        /// </summary>
        private readonly ListRuleProvider _indexOptionsListRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public DropStatementRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _indexOptionsListRuleProvider = new ListRuleProvider(_alignments, _options, BreakType.SimpleWrap);
            // The shared DDL clause aligner, used by the index, trigger, assembly and event
            // notification handlers.
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(DropObjectsStatement fragment)
        {
            // With a single object no list rule is added; with "DROP TABLE a, b" the items align
            // to DROP.
            if (fragment.Objects.Count > 1)
            {
                AlignMultipleDrops(fragment, fragment.Objects);
            }
        }

        public void ProvideFor(DropDatabaseStatement fragment)
        {
            if (fragment.Databases.Count > 1)
            {
                AlignMultipleDrops(fragment, fragment.Databases);
            }
        }

        public void ProvideFor(DropIndexStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            // The clause break rule added here is what each DropIndexClause later fetches by the
            // name "Clause".
            alignmentSet.SetCollapseForDdl(_options);
            alignmentSet.AddBreakRuleForClauses();

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            if (fragment.DropIndexClauses.Count > 1)
            {
                AlignMultipleDrops(fragment, fragment.DropIndexClauses);
            }
        }

        public void ProvideFor(DropIndexClause fragment)
        {
            // Throws when the clause is not inside a DropIndexStatement on the fragment stack.
            var dropIndexStatement = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(DropIndexStatement));
            var breakRule = _alignments.GetAlignmentSet(dropIndexStatement).GetBreakerWithName("Clause");
            var onToken = fragment.GetNonWhitespaceTokens()
                                  .FirstTokenOfType(TSqlTokenType.On);
            // Each index clause breaks before ON, so "DROP INDEX ix ON dbo.t" puts "ON dbo.t" on
            // its own line.
            breakRule.BreakOn(onToken);


            // Options are optional; only when present do WITH and its list get break and alignment
            // rules.
            if (fragment.Options.Any())
            {
                var withToken = fragment.GetNonWhitespaceTokens()
                                        .FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(withToken);
                _indexOptionsListRuleProvider.AlignTo(fragment.Options, withToken);

                // The parentheses around each option are aligned to the same WITH token as the
                // list.
                foreach (var range in fragment.Options.Select(option => option.SurroundingParentheses()))
                {
                    _parenthesisRuleProvider.AlignTo(range.Start, range.End, fragment, withToken);
                }
            }
        }

        public void ProvideFor(DropTriggerStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            BreakOnOnToken(fragment);
        }

        public void ProvideFor(DropAssemblyStatement fragment)
        {
            // Only the WITH NO_DEPENDENTS form gets any layout; a plain DROP ASSEMBLY adds no
            // rules.
            if (fragment.WithNoDependents)
            {
                _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
                var breakRule = _alignments.GetOrCreateAlignmentSet(fragment)
                                           .AddBreakRuleForClauses();

                // The break lands on the WITH keyword that begins WITH NO_DEPENDENTS.
                var noDependentsToken = fragment.GetNonWhitespaceTokens()
                                                .FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(noDependentsToken);
            }
        }

        public void ProvideFor(DropEventNotificationStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            BreakOnOnToken(fragment);

            // More than one notification aligns the list to the NOTIFICATION identifier token.
            if (fragment.Notifications.Count > 1)
            {
                var event2ForToken = fragment.GetNonWhitespaceTokens()
                                             .FirstIdentifierToken("NOTIFICATION");

                _listRuleProvider.AlignTo(fragment.Notifications, event2ForToken);
            }
        }

        public void ProvideFor(DropSignatureStatement fragment)
        {
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment)
                                       .AddBreakRuleForClauses();
            // The break goes before BY, which also anchors the crypto list when that list holds
            // more than one item.
            var byToken = fragment.GetNonWhitespaceTokens()
                                  .FirstTokenOfType(TSqlTokenType.By);
            breakRule.BreakOn(byToken);

            if (fragment.Cryptos.Count > 1)
            {
                _listRuleProvider.AlignTo(fragment.Cryptos, byToken);
            }
        }

        /// <summary>
        /// Shared by the trigger and event notification handlers; it requests a clause break rule
        /// on the statement's set and breaks before its first ON keyword.
        /// </summary>
        private void BreakOnOnToken(TSqlFragment fragment)
        {
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment)
                                       .AddBreakRuleForClauses();
            var onToken = fragment.GetNonWhitespaceTokens()
                                  .FirstTokenOfType(TSqlTokenType.On);
            breakRule.BreakOn(onToken);
        }

        /// <summary>
        /// Items align to the statement's DROP keyword, which comes before the first item; callers
        /// only pass lists with two or more items.
        /// </summary>
        private void AlignMultipleDrops<TFragment>(TSqlFragment fragment, IEnumerable<TFragment> objects)
            where TFragment : TSqlFragment
        {
            // The first DROP token among the statement's tokens precedes the first item and
            // anchors the list.
            var dropToken = fragment.GetNonWhitespaceTokens()
                                    .FirstTokenOfType(TSqlTokenType.Drop);
            _listRuleProvider.AlignTo(objects, dropToken);
        }
    }
}
