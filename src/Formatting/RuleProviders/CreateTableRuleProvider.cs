/*
 * Builds layout rules for the table bodies of CREATE TABLE, CREATE TYPE ... AS TABLE and a
 * function's RETURNS table, and for the SYSTEM_VERSIONING table option. The three table entry
 * points all pass through ProvideForCommonCreateTable. It hands the column definitions to
 * TableRuleProviderHelper, anchored on a clause token. When options exist, it also adds a clause
 * break before WITH, an equals rule for every option and parenthesis alignment to that same token.
 * All rules go into the shared AlignmentSets, looked up by fragment or token through
 * GetOrCreateAlignmentSet.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateTableRuleProvider
        : IRuleProvider<CreateTableStatement>,
            IRuleProvider<CreateTypeTableStatement>,
            IRuleProvider<TableValuedFunctionReturnType>,
            IRuleProvider<SystemVersioningTableOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;
        private readonly TableRuleProviderHelper _tableRuleProviderHelper;

        public CreateTableRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            // One parenthesis provider is shared by the table-option list and the
            // SYSTEM_VERSIONING sub-options, so both get the same non-breaking parenthesis
            // handling.
            _parenthesisRuleProvider = ParenthesisRuleProvider.NoBreaking(_alignments, _options);
            _tableRuleProviderHelper = new TableRuleProviderHelper(alignments, options);
        }

        public void ProvideFor(CreateTableStatement fragment)
        {
            ProvideForCommonCreateTable(fragment, fragment.Definition, fragment.Options);

            _alignments.GetOrCreateAlignmentSet(fragment.SchemaObjectName).SetWhitespace(0, false, true);

            // The ON filegroup or partition-scheme clause is optional. Its ON keyword is searched
            // only among the tokens that come before that fragment.
            if (fragment.OnFileGroupOrPartitionScheme != null)
            {
                var onToken = fragment.OnFileGroupOrPartitionScheme.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.On);
                var onFileSetAlignmentSet = _alignments.GetOrCreateAlignmentSet(onToken);
                onFileSetAlignmentSet.SetWhitespace(0, true);

                // The scheme name gets its own whitespace setting only in the partition form, such
                // as ON ps(col), and not for a plain filegroup name.
                if (fragment.OnFileGroupOrPartitionScheme.PartitionSchemeColumns.Any())
                {
                    _alignments.GetOrCreateAlignmentSet(fragment.OnFileGroupOrPartitionScheme.Name)
                        .SetWhitespace(0, false, true);
                }
            }
        }

        public void ProvideFor(CreateTypeTableStatement fragment) =>
            ProvideForCommonCreateTable(fragment, fragment.Definition, fragment.Options);

        /// <summary>
        /// A function's return table has no table options, so the empty list skips the option
        /// branch. The RETURNS keyword is passed as the anchor instead of looking for CREATE inside
        /// the declared table body.
        /// </summary>
        public void ProvideFor(TableValuedFunctionReturnType fragment) =>
            ProvideForCommonCreateTable(
                fragment.DeclareTableVariableBody,
                fragment.DeclareTableVariableBody.Definition,
                new List<TableOption>(),
                fragment.GetNonWhitespaceTokensBeforeFragment().FirstIdentifierToken("RETURNS"));

        /// <summary>
        /// Gathers whichever sub-options appear (history table, retention period, data consistency
        /// check) and aligns their parentheses to the SYSTEM_VERSIONING keyword. For example,
        /// SYSTEM_VERSIONING = ON alone gives an empty list and adds no rule.
        /// </summary>
        public void ProvideFor(SystemVersioningTableOption fragment)
        {
            var systemVersioningToken = fragment
                .GetNonWhitespaceTokens()
                .FirstIdentifierToken("SYSTEM_VERSIONING");

            var additionalFragments = new List<TSqlFragment>();
            if (fragment.HistoryTable != null)
            {
                additionalFragments.Add(fragment.HistoryTable);
            }

            if (fragment.RetentionPeriod != null)
            {
                additionalFragments.Add(fragment.RetentionPeriod);
            }

            // DATA_CONSISTENCY_CHECK is held only as an OptionState and has no fragment of its
            // own. Its keyword token is therefore wrapped in a TokenRange over the script's token
            // stream so it can join the fragment list.
            if (fragment.ConsistencyCheckEnabled != OptionState.NotSet)
            {
                var dccToken = fragment
                    .GetNonWhitespaceTokens()
                    .FirstIdentifierToken("DATA_CONSISTENCY_CHECK");

                additionalFragments.Add(
                    new TokenRange(dccToken)
                        .AsFakeFragment(fragment.ScriptTokenStream)
                );
            }

            if (additionalFragments.Any())
            {
                _parenthesisRuleProvider.AlignTo(
                    additionalFragments, systemVersioningToken);
            }
        }

        /// <summary>
        /// clauseToken replaces the CREATE lookup when given. Every alignment in this method,
        /// including the option parentheses, anchors on the resulting token.
        /// </summary>
        private void ProvideForCommonCreateTable(
            TSqlFragment fragment,
            TableDefinition definition,
            IList<TableOption> options,
            TSqlParserToken clauseToken = null)
        {
            var createToken = clauseToken
                              ?? fragment.GetNonWhitespaceTokens()
                                  .FirstTokenOfType(TSqlTokenType.Create);

            _tableRuleProviderHelper.ProvideForCommonTable(fragment, definition, createToken);

            if (options.Any())
            {
                var tableSet = _alignments.GetOrCreateAlignmentSet(fragment);
                // The clause break rule sits on the whole table's set. Calling BreakOn(withToken)
                // below is what lets WITH begin its own line.
                var breakRule = tableSet.AddBreakRuleForClauses();

                foreach (var tableOption in options)
                {
                    // Every equals sign inside every option gets an equals rule. For example, WITH
                    // (DATA_COMPRESSION = PAGE, MEMORY_OPTIMIZED = ON) yields two rules.
                    foreach (var equalsToken in tableOption.GetNonWhitespaceTokens()
                        .AllOfType(TSqlTokenType.EqualsSign))
                    {
                        _alignments.AddRuleForEquals(equalsToken, _options);
                    }
                }

                _parenthesisRuleProvider.AlignTo(options, createToken);

                // WITH is looked for among the tokens that come before the option list as a whole,
                // not before each option.
                var withToken = options
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.With);

                breakRule.BreakOn(withToken);
                _alignments.GetOrCreateAlignmentSet(withToken).SetWhitespace(0, false, true);
            }
        }
    }
}
