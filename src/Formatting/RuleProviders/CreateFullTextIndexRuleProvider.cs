/*
 * Builds layout rules for CREATE FULLTEXT INDEX and for its catalog and filegroup clause. The
 * statement handler aligns the indexed column list against CREATE and breaks lines before KEY and
 * before the first ON. It aligns KEY to the left edge of the statement and, when options exist,
 * breaks before WITH and aligns the option list after it. The catalog handler breaks before the
 * clause's first real token and, if the clause is wrapped in parentheses, aligns those parentheses
 * around that token. Both handlers add their rules to the shared AlignmentSets.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateFullTextIndexRuleProvider :
        IRuleProvider<Microsoft.SqlServer.TransactSql.ScriptDom.CreateFullTextIndexStatement>,
        IRuleProvider<Microsoft.SqlServer.TransactSql.ScriptDom.FullTextCatalogAndFileGroup>
    {
        private readonly AlignmentSets _alignments;
        private readonly ParenthesisedListRuleProvider _constraintsParenthesisedListRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ListRuleProvider _optionsListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public CreateFullTextIndexRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            _constraintsParenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
            _optionsListRuleProvider = new ListRuleProvider(_alignments, _options);
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
        }

        public void ProvideFor(Microsoft.SqlServer.TransactSql.ScriptDom.CreateFullTextIndexStatement fragment)
        {
            var clauseBreaker = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            // The column list is aligned only when columns are given, so an empty list adds no
            // parenthesis rules.
            if (fragment.FullTextIndexColumns.Any())
            {
                var createToken = fragment.GetNonWhitespaceTokens()
                    .FirstTokenOfType(Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType.Create);
                _constraintsParenthesisedListRuleProvider.AlignListTo(fragment.FullTextIndexColumns, createToken);
            }

            var keyIndexToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType.Key);
            clauseBreaker.BreakOn(keyIndexToken);
            // KEY is left-aligned relative to the statement, so after the break it starts at the
            // statement's own column rather than being indented.
            _alignments.GetOrCreateAlignmentSet(keyIndexToken).SetRelativeAlignment(fragment, AlignmentType.LeftAligned);
            // The whitespace rule is set on the set that belongs to KEY, not on the set that
            // belongs to the statement.
            _alignments.GetOrCreateAlignmentSet(keyIndexToken).SetWhitespace(0, true, false, false);

            // FirstTokenOfType returns the earliest ON, so only that one gets the break here; the
            // catalog clause handles its own first token separately.
            var onToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType.On);
            clauseBreaker.BreakOn(onToken);

            if (fragment.Options.Any())
                AlignOptions(fragment);
        }

        public void ProvideFor(Microsoft.SqlServer.TransactSql.ScriptDom.FullTextCatalogAndFileGroup fragment)
        {
            var clauseBreaker = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            // Skipping comments makes the break land on the clause's first keyword even when a
            // comment comes first.
            var token = fragment.GetNonWhitespaceTokens().FirstNonComment();
            clauseBreaker.BreakOn(token);

            // ContainingParentheses yields null when the clause is not wrapped in parentheses; in
            // that case only the line break is applied.
            var parenthesis = fragment.ContainingParentheses();
            if (parenthesis != null)
                _parenthesisRuleProvider.AlignTo(parenthesis.Start, parenthesis.End, fragment, token);
        }

        /// <summary>
        /// Gives every option an equals-sign rule, then breaks before WITH and lays out the options
        /// as a list anchored on WITH.
        /// </summary>
        private void AlignOptions(Microsoft.SqlServer.TransactSql.ScriptDom.CreateFullTextIndexStatement fragment)
        {
            var clauseBreaker = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            foreach (var option in fragment.Options)
                _alignments.AddRuleForEquals(option, _options);

            var withToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType.With);
            clauseBreaker.BreakOn(withToken);
            _optionsListRuleProvider.AlignTo(fragment.Options, withToken, true);
        }
    }
}
