/*
 * Registers layout rules for T-SQL index statements: CREATE INDEX, CREATE COLUMNSTORE INDEX,
 * CREATE XML INDEX, ALTER INDEX and inline index definitions. Each handler gets or creates the
 * fragment's alignment set and adds a clause break rule to it. It then marks keyword tokens such
 * as ON, WITH, WHERE, INCLUDE or USING as break points, and aligns parenthesised column and option
 * lists to an anchor token. The three CREATE handlers share ProvideForCommonCreateIndex for the
 * CREATE, ON, column, WITH and WHERE parts, then add their own clauses.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleCollection;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterIndexRuleProvider :
        IRuleProvider<CreateIndexStatement>,
        IRuleProvider<CreateColumnStoreIndexStatement>,
        IRuleProvider<CreateXmlIndexStatement>,
        IRuleProvider<AlterIndexStatement>,
        IRuleProvider<IndexDefinition>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        /// <summary>
        /// Built by ForConstraintOptions and used for WITH option lists and inline index columns,
        /// while _parenthesisedListRuleProvider, built by ForConstraintColumns, aligns key and
        /// INCLUDE column lists.
        /// </summary>
        private readonly ParenthesisedListRuleProvider _indexColumnsListRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateAlterIndexRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = ParenthesisedListRuleProvider.ForConstraintColumns(_alignments, _options);
            _indexColumnsListRuleProvider = ParenthesisedListRuleProvider.ForConstraintOptions(_alignments, _options);
        }

        public void ProvideFor(CreateIndexStatement fragment)
        {
            // Translated80SyntaxTo90 becomes isBackwardsCompatibleSyntax, so for the older syntax
            // the WITH break is still added but the option list is not aligned.
            ProvideForCommonCreateIndex(fragment, fragment.Columns, fragment.IndexOptions, fragment.FilterPredicate,
                fragment.Translated80SyntaxTo90);

            // INCLUDE gets its own break, found among the tokens just before the list, and the
            // included columns align to CREATE like the key columns.
            if (fragment.IncludeColumns.Any())
            {
                var parentAlignmentSet = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
                var createToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Create);
                var includeToken =
                    fragment.IncludeColumns.GetNonWhitespaceTokensBeforeFragment()
                        .FirstIdentifierToken("INCLUDE");
                parentAlignmentSet.BreakOn(includeToken);
                _parenthesisedListRuleProvider.AlignListTo(fragment.IncludeColumns, createToken);
            }

            var fileGroupOrPartitionSchemeFragment = fragment.OnFileGroupOrPartitionScheme;
            // The shared method only breaks the statement's first ON, the one before the table
            // name, so the ON before a filegroup or partition scheme needs this extra break.
            if (fileGroupOrPartitionSchemeFragment != null)
                BreakFileGroupOrPartitionScheme(fragment, fileGroupOrPartitionSchemeFragment);
        }

        public void ProvideFor(CreateColumnStoreIndexStatement fragment)
        {
            // No backwards-compatible flag is passed, so options are aligned whenever
            // SurroundingParentheses finds parentheses.
            ProvideForCommonCreateIndex(fragment, fragment.Columns, fragment.IndexOptions, fragment.FilterPredicate);

            var fileGroupOrPartitionSchemeFragment = fragment.OnFileGroupOrPartitionScheme;
            if (fileGroupOrPartitionSchemeFragment != null)
                BreakFileGroupOrPartitionScheme(fragment, fileGroupOrPartitionSchemeFragment);
        }

        /// <summary>
        /// Breaks the parent's clause rule at the first non-comment token before the filegroup or
        /// partition scheme, filtered through IfOfType(On).
        /// </summary>
        private void BreakFileGroupOrPartitionScheme(TSqlFragment parentIndexFragment,
            TSqlFragment fileGroupOrPartitionSchemeFragment)
        {
            var parentAlignmentSet = _alignments.GetOrCreateAlignmentSet(parentIndexFragment).AddBreakRuleForClauses();
            var token =
                fileGroupOrPartitionSchemeFragment.GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.On);
            parentAlignmentSet.BreakOn(token);
        }

        public void ProvideFor(CreateXmlIndexStatement fragment)
        {
            // A null XmlColumn becomes an empty list so the shared method skips column alignment;
            // null for the filter means no WHERE break is added.
            var columnFragments = fragment.XmlColumn == null
                ? new List<TSqlFragment>()
                : new List<TSqlFragment> {fragment.XmlColumn};
            ProvideForCommonCreateIndex(fragment, columnFragments, fragment.IndexOptions, null);

            if (fragment.SecondaryXmlIndexName != null)
            {
                var parentAlignmentSet =
                    _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

                var token =
                    fragment.SecondaryXmlIndexName.GetNonWhitespaceTokensBeforeFragment()
                        .FirstIdentifierToken("USING");
                parentAlignmentSet.BreakOn(token);
            }
        }

        /// <summary>
        /// Order matters: the alignment set gets DDL collapse settings and a clause break rule
        /// before any BreakOn uses that rule.
        /// </summary>
        private void ProvideForCommonCreateIndex<TColumnType>(TSqlStatement fragment, IList<TColumnType> columns,
            IList<IndexOption> indexOptions, BooleanExpression filterPredicate,
            bool isBackwardsCompatibleSyntax = false) where TColumnType : TSqlFragment
        {
            var createToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Create);

            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var parentAlignmentSet = alignmentSet.AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var onToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.On);
            parentAlignmentSet.BreakOn(onToken);

            if (columns.Any())
                _parenthesisedListRuleProvider.AlignListTo(columns, createToken);


            if (indexOptions.Any())
            {
                var optionList = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                parentAlignmentSet.BreakOn(optionList);
                // For example WITH (FILLFACTOR = 80) is aligned to WITH, while an option list
                // without surrounding parentheses only gets the break.
                if (!isBackwardsCompatibleSyntax
                    && indexOptions.SurroundingParentheses() != null)
                    _indexColumnsListRuleProvider.AlignListTo(indexOptions, optionList);
            }

            if (filterPredicate != null)
            {
                var whereToken = filterPredicate.GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.Where);
                parentAlignmentSet.BreakOn(whereToken);
            }
        }

        public void ProvideFor(AlterIndexStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var parentAlignmentSet = alignmentSet.AddBreakRuleForClauses();

            if (fragment.IndexOptions.Any())
            {
                // Both ALTER INDEX ... REBUILD WITH (...) and ALTER INDEX ... SET (...) carry
                // IndexOptions, so the first WITH or SET token serves as the break and as the
                // alignment anchor.
                var with = fragment.GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.With, TSqlTokenType.Set);
                parentAlignmentSet.BreakOn(with);
                _indexColumnsListRuleProvider.AlignListTo(fragment.IndexOptions, with);
            }

            // Set and UpdateSelectiveXmlPaths get no action-keyword break; other kinds break at
            // the first DISABLE, REBUILD or REORGANIZE identifier.
            if (fragment.AlterIndexType != AlterIndexType.Set && fragment.AlterIndexType != AlterIndexType.UpdateSelectiveXmlPaths)
            {
                var alterIndexOption = fragment.GetNonWhitespaceTokens()
                    .FirstIdentifierToken("DISABLE", "REBUILD", "REORGANIZE");
                parentAlignmentSet.BreakOn(alterIndexOption);
            }

            var onToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.On);
            parentAlignmentSet.BreakOn(onToken);


            if (fragment.Partition != null)
            {
                // The partition number is wrapped in a fake fragment starting at PARTITION so the
                // equals rule covers PARTITION = n.
                var rangeFakeFragment = fragment.Partition.AsFakeFragmentWithStart("PARTITION");
                _alignments.AddRuleForEquals(rangeFakeFragment, _options);
            }
        }

        /// <summary>
        /// For an inline index, columns align to the INDEX keyword, and the WITH before the options
        /// gets its own alignment set with whitespace on both sides plus a break from the
        /// definition's clause rule.
        /// </summary>
        public void ProvideFor(IndexDefinition fragment)
        {
            var columnsAlignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            columnsAlignmentSet.SetCollapseForDdl(_options);
            var columnsBreakRule = columnsAlignmentSet.AddBreakRuleForClauses();

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            if (fragment.Columns.Any())
            {
                var indexToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Index);
                _indexColumnsListRuleProvider.AlignListTo(fragment.Columns, indexToken);
            }


            if (fragment.IndexOptions.Any())
            {
                var with = fragment.IndexOptions.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.With);

                _alignments.GetOrCreateAlignmentSet(with)
                    .SetWhitespace(new BeforeAndAfter(true));
                columnsBreakRule.BreakOn(with);
            }
        }
    }
}
