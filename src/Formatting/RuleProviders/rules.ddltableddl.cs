/*
 * Sets up layout rules for ALTER TABLE statements and their sub-statements. The top-level
 * statement only marks its alignment set collapsible for DDL. Each sub-statement handler adds
 * clause break rules on its leading keyword (the last ALTER, ADD, DROP, REBUILD or
 * ENABLE/DISABLE). It then aligns element lists, parenthesised option lists or equals signs to
 * that keyword. The drop-element handler reads DROP from the parent fragment on the shared
 * fragment stack, so it relies on being called while its drop statement is that parent. Tokens are
 * found by scanning forward, or in reverse when the last match is wanted.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class AlterTableRuleProvider :
        IRuleProvider<AlterTableStatement>,
        IRuleProvider<AlterTableAlterColumnStatement>,
        IRuleProvider<AlterTableAddTableElementStatement>,
        IRuleProvider<AlterTableDropTableElementStatement>,
        IRuleProvider<AlterTableDropTableElement>,
        IRuleProvider<AlterTableRebuildStatement>,
        IRuleProvider<AlterTableSetStatement>,
        IRuleProvider<AlterTableChangeTrackingModificationStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        /// <summary>
        /// Shared parenthesis provider with default break types; the SET handler builds its own
        /// variant instead.
        /// </summary>
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public AlterTableRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(AlterTableStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            // Only collapsing is configured here; breaks and alignment come from the sub-statement
            // handlers.
            alignmentSet.SetCollapseForDdl(_options);
        }

        public void ProvideFor(AlterTableAlterColumnStatement fragment)
        {
            // Break on ALTER COLUMN
            var alterColumnClause =
                fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.Alter);

            // Searching in reverse picks the last ALTER. In ALTER TABLE t ALTER COLUMN c INT the
            // first ALTER belongs to ALTER TABLE, so the reverse scan returns the one before
            // COLUMN.
            var breakAfter = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            breakAfter.BreakOn(alterColumnClause);

            // Break on ADD (if it's there)
            var addClause =
                fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Add);

            if (addClause != null)
            {
                // A second clause break rule is added rather than reusing breakAfter, so ADD gets
                // its own rule on the same alignment set.
                var breakAfterAdd = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
                breakAfterAdd.BreakOn(addClause);
            }
            
            // Whitespace before the last COLLATE (if it's there)
            var collateKeyword = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.Collate);
            if (collateKeyword != null)
            {
                // The whitespace rule is set on the COLLATE token's own alignment set, not on the
                // statement's.
                _alignments.GetOrCreateAlignmentSet(collateKeyword).SetWhitespace(0, true);
            }
        }

        public void ProvideFor(AlterTableAddTableElementStatement fragment)
        {
            var addKeyword = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Add);
            _alignments.GetOrCreateAlignmentSet(fragment)
                .AddBreakRuleForClauses()
                .BreakOn(addKeyword);

            // Break together columns, table and system time constraints
            var constraints = new List<TSqlFragment>();
            // Columns come first, then table constraints, then the period, so the aligned list
            // keeps that order under ADD.
            constraints.AddRange(fragment.Definition.ColumnDefinitions);
            constraints.AddRange(fragment.Definition.TableConstraints);

            var systemTimeConstraint = fragment.Definition.SystemTimePeriod;
            if (systemTimeConstraint != null)
            {
                constraints.Add(systemTimeConstraint);
            }
            
            // An ADD with none of these element kinds yields an empty list, and an empty list is
            // not aligned.
            if (constraints.Any())
            {
                _listRuleProvider.AlignTo(constraints, addKeyword, true);
            }
        }

        public void ProvideFor(AlterTableDropTableElementStatement fragment)
        {
            var dropKeyword = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Drop);
            _alignments.GetOrCreateAlignmentSet(fragment)
                .AddBreakRuleForClauses()
                .BreakOn(dropKeyword);

            // Any returns false both for an empty list and when every element is a period. For
            // example, DROP PERIOD FOR SYSTEM_TIME has one Period element, so it gets the DROP
            // break but no list alignment.
            var breakOnDropClauses = fragment.AlterTableDropTableElements.Any(element =>
                element.TableElementType != TableElementType.Period);

            if (breakOnDropClauses)
            {
                _listRuleProvider.AlignTo(fragment.AlterTableDropTableElements, dropKeyword, false);
            }
        }

        public void ProvideFor(AlterTableDropTableElement fragment)
        {
            // DROP is taken from the parent statement on the fragment stack, so the constraint
            // options align to the enclosing statement's keyword.
            var elementKeyword = _alignments.FragmentStack.Parent.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Drop); // DROP
            if (fragment.DropClusteredConstraintOptions.Any())
            {
                _parenthesisRuleProvider.AlignTo(
                    fragment.DropClusteredConstraintOptions,
                    elementKeyword
                );

                var breakOnConstraints = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
                // The reverse scan takes the last WITH in the element as the break point for its
                // options.
                var clauseSeed = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.With);
                breakOnConstraints.BreakOn(clauseSeed);
            }
        }

        public void ProvideFor(AlterTableRebuildStatement fragment)
        {
            var breakOn = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            // REBUILD is matched by identifier text rather than by token type.
            var clauseKeyword = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("REBUILD");
            breakOn.BreakOn(clauseKeyword);

            // Add break (for partition) + whitespace for WITH
            var withKeyword = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.With);
            if (withKeyword != null)
            {
                // WITH gets its own line only when a partition is specified; otherwise it stays on
                // the REBUILD line but still receives the whitespace rule.
                if (fragment.Partition != null)
                {
                    breakOn.BreakOn(withKeyword);
                }
                _alignments.GetOrCreateAlignmentSet(withKeyword).SetWhitespace(0, false, true);
            }

            // Equals operations
            _alignments.AddRuleForEquals(fragment, _options);

            // Parenthesised lists
            if (fragment.IndexOptions.Any())
            {
                // Index options are aligned to REBUILD, not to WITH.
                _parenthesisedListRuleProvider.AlignListTo(fragment.IndexOptions, clauseKeyword);
            }
        }

        public void ProvideFor(AlterTableSetStatement fragment)
        {
            // A separate provider is built here so the options' opening parenthesis never breaks,
            // unlike the shared _parenthesisRuleProvider.
            var tableOptionsParenthesisRules = new ParenthesisRuleProvider(_alignments, _options,
                openingParenthesisBreakType: BreakType.Never);
            
            // Equals operations
            foreach (var tableOption in fragment.Options)
            {
                _alignments.AddRuleForEquals(tableOption, _options);
            }

            // The first SET token anchors the alignment of the whole option list.
            var lastKeyword = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Set);
            tableOptionsParenthesisRules.AlignTo(fragment.Options, lastKeyword);
        }

        public void ProvideFor(AlterTableChangeTrackingModificationStatement fragment)
        {
            var breakOn = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            var clauseKeyword =
                fragment.GetNonWhitespaceTokens().FirstIdentifierToken("ENABLE", "DISABLE"); // ENABLE/DISABLE
            breakOn.BreakOn(clauseKeyword);

            // Clause key word breaking
            var withKeyword = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With); // WITH
            if (withKeyword != null)
            {
                breakOn.BreakOn(withKeyword);
            }

            // Parenthesisis
            var changeTrackingOptionsParenthesis = fragment.ContainingParentheses();
            // Without surrounding parentheses no alignment is added; withKeyword may be null here
            // when no WITH was found.
            if (changeTrackingOptionsParenthesis != null)
            {
                _parenthesisRuleProvider.AlignTo(
                    changeTrackingOptionsParenthesis.Start,
                    changeTrackingOptionsParenthesis.End,
                    fragment,
                    withKeyword);
            }

            // Equals rules are added only when TRACK_COLUMNS_UPDATED was given, as in WITH
            // (TRACK_COLUMNS_UPDATED = ON).
            if (fragment.TrackColumnsUpdated != OptionState.NotSet)
            {
                _alignments.AddRuleForEquals(fragment, _options);
            }
        }
    }
}
