/*
 * Builds layout rules for CREATE STATISTICS and UPDATE STATISTICS statements and their options.
 * Each statement handler adds a clause break rule on the statement's set and aligns clauses after
 * the first token. It breaks before ON, WHERE or WITH where present, and aligns column lists,
 * target names and options to the CREATE or UPDATE keyword. The option handlers add equals rules
 * and align RESAMPLE partition lists. Two list providers exist: a general one, and one built with
 * suppressNewLines for partition numbers.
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
    internal class CreateUpdateStatisticsRuleProvider
        : IRuleProvider<CreateStatisticsStatement>,
            IRuleProvider<UpdateStatisticsStatement>,
            IRuleProvider<StatisticsOption>,
            IRuleProvider<ResampleStatisticsOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;
        /// <summary>
        /// Built with suppressNewLines: true and used only for the partition numbers of RESAMPLE.
        /// </summary>
        private readonly ListRuleProvider _partitionsListRuleProvider;

        public CreateUpdateStatisticsRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);

            _partitionsListRuleProvider = new ListRuleProvider(
                alignments: _alignments,
                options: _options,
                suppressNewLines: true);

            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateStatisticsStatement fragment)
        {
            var createToken =
                fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Create);

            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            // Only CREATE STATISTICS applies the DDL collapse setting; the UPDATE handler below
            // leaves it out.
            alignmentSet.SetCollapseForDdl(_options);
            var breakRule = alignmentSet.AddBreakRuleForClauses();

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // Only the first non-comment token before the table name is examined, and IfOfType
            // filters it against ON rather than searching further back.
            var onToken = fragment.OnName
                .GetNonWhitespaceTokensBeforeFragment()
                .FirstNonComment()
                .IfOfType(TSqlTokenType.On);

            breakRule.BreakOn(onToken);

            // The parenthesised column list rule is added only when columns are named.
            if (fragment.Columns.Any())
            {
                _parenthesisedListRuleProvider.AlignListTo(fragment.Columns, createToken);
            }

            // WHERE exists only for filtered statistics, so the break before it is conditional.
            if (fragment.FilterPredicate != null)
            {
                var whereToken = fragment.FilterPredicate
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.Where);

                breakRule.BreakOn(whereToken);
            }

            if (fragment.StatisticsOptions.Any())
            {
                var tokenBeforeWith = fragment.StatisticsOptions
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.With);

                breakRule.BreakOn(tokenBeforeWith);

                _listRuleProvider.AlignTo(fragment.StatisticsOptions, createToken, true);
            }
        }

        public void ProvideFor(UpdateStatisticsStatement fragment)
        {
            var updateToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Update);
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            if (fragment.SubElements.Any())
            {
                // Parentheses are aligned only when the sub-elements are enclosed in them; an
                // unparenthesised single name is left as is. The token right before the names is
                // checked, since SurroundingParentheses would find parentheses of other statements.
                if (fragment.SubElements.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IsOfType(TSqlTokenType.LeftParenthesis))
                {
                    _parenthesisRuleProvider.AlignTo(fragment.SubElements, updateToken);
                }
            }

            if (fragment.StatisticsOptions.Any())
            {
                // Unlike CREATE, this searches the tokens before the options for the first WITH,
                // instead of testing only the nearest non-comment token.
                var tokenBeforeWith = fragment.StatisticsOptions
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(tokenBeforeWith);

                _listRuleProvider.AlignTo(fragment.StatisticsOptions, updateToken, true);
            }
        }

        /// <summary>
        /// Each statistics option gets an equals rule through the fragment overload rather than
        /// token by token.
        /// </summary>
        public void ProvideFor(StatisticsOption fragment) => _alignments.AddRuleForEquals(fragment, _options);

        /// <summary>
        /// For RESAMPLE ON PARTITIONS (1, 2), both the parentheses and the number list align to the
        /// RESAMPLE keyword. Without partitions, nothing is added.
        /// </summary>
        public void ProvideFor(ResampleStatisticsOption fragment)
        {
            var resampleToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("RESAMPLE");
            if (fragment.Partitions.Any())
            {
                _parenthesisRuleProvider.AlignTo(fragment.Partitions, resampleToken);
                _partitionsListRuleProvider.AlignTo(fragment.Partitions, resampleToken, true);
            }
        }
    }
}
