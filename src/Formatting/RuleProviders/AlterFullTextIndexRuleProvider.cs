/*
 * Lays out ALTER FULLTEXT INDEX statements. The statement provider creates the clause break rule
 * and breaks at ON. Each action provider then finds the enclosing statement on the fragment stack
 * and adds its own keyword to that statement's breaker named Clause. The actions call
 * GetAlignmentSet rather than creating a set, so they rely on the statement having been handled
 * first. WITH NO POPULATION gets its own break, left-aligned with the action keyword and indented
 * by one tab. ADD also aligns its column list and parentheses under ADD.
 */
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
    internal class AlterFullTextIndexRuleProvider :
        IRuleProvider<AlterFullTextIndexStatement>,
        IRuleProvider<SimpleAlterFullTextIndexAction>,
        IRuleProvider<SetSearchPropertyListAlterFullTextIndexAction>,
        IRuleProvider<SetStopListAlterFullTextIndexAction>,
        IRuleProvider<DropAlterFullTextIndexAction>,
        IRuleProvider<AlterColumnAlterFullTextIndexAction>,
        IRuleProvider<AddAlterFullTextIndexAction>
    {
        private readonly AlignmentSets _alignments;
        /// <summary>
        /// Words that can begin a simple action. The first one found among the parent's tokens
        /// becomes the break point.
        /// </summary>
        private readonly string[] _breakableActionIdentifiers;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public AlterFullTextIndexRuleProvider(AlignmentSets alignments,
            LayoutOptions options
        )
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _parenthesisRuleProvider =
                ParenthesisRuleProvider.ForCreateAlterStatement(_alignments, _options);
            _breakableActionIdentifiers = new[]
            {
                "START",
                "STOP",
                "RESUME",
                "PAUSE",
                "ENABLE",
                "DISABLE"
            };
        }

        public void ProvideFor(AlterFullTextIndexStatement fragment)
        {
            var rule = _alignments.GetOrCreateAlignmentSet(fragment)
                .AddBreakRuleForClauses();
            var firstToken = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.On);
            rule.BreakOn(firstToken);
        }

        /// <summary>
        /// When the parent holds none of the listed words, the break falls back to the SET keyword.
        /// </summary>
        public void ProvideFor(SimpleAlterFullTextIndexAction fragment)
        {
            // The search runs over the parent on the fragment stack, so the keyword is looked for
            // outside the action's own tokens.
            var identifierToken =
                _alignments.FragmentStack.Parent.GetNonWhitespaceTokens()
                    .FirstIdentifierToken(_breakableActionIdentifiers);
            if (identifierToken != null)
            {
                var alterStatementFragment = GetParentAlterStatement();
                _alignments.GetAlignmentSet(alterStatementFragment)
                    .GetBreakerWithName("Clause")
                    .BreakOn(identifierToken);
            }
            else
            {
                BreakOnSet();
            }
        }

        public void ProvideFor(SetSearchPropertyListAlterFullTextIndexAction fragment)
        {
            // Adds an equals-sign rule for the property list assignment before the breaks are set.
            _alignments.AddRuleForEquals(fragment, _options);
            if (fragment.WithNoPopulation)
            {
                // SET is searched for in the tokens before the fragment. The same token then
                // anchors the WITH NO POPULATION alignment.
                var clauseToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.Set);
                FormatWithNoPopulation(fragment, clauseToken);
            }
            BreakOnSet();
        }

        public void ProvideFor(SetStopListAlterFullTextIndexAction fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
            if (fragment.WithNoPopulation)
            {
                var clauseToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.Set);
                FormatWithNoPopulation(fragment, clauseToken);
            }
            BreakOnSet();
        }

        public void ProvideFor(DropAlterFullTextIndexAction fragment)
        {
            // DROP is searched from the start of the parent's tokens. ALTER and ADD below are
            // searched in reverse instead.
            var clauseToken = _alignments.FragmentStack.Parent.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Drop);
            var alterStatementFragment = GetParentAlterStatement();
            _alignments.GetAlignmentSet(alterStatementFragment)
                .GetBreakerWithName("Clause")
                .BreakOn(clauseToken);
            if (fragment.WithNoPopulation)
            {
                FormatWithNoPopulation(fragment, clauseToken);
            }
        }

        public void ProvideFor(AlterColumnAlterFullTextIndexAction fragment)
        {
            // A reverse search picks the last ALTER in the parent. That is the action's ALTER
            // COLUMN, not the statement's opening ALTER.
            var clauseToken = _alignments.FragmentStack.Parent
                .GetNonWhitespaceTokensReversed()
                .FirstTokenOfType(TSqlTokenType.Alter);
            var alterStatementFragment = GetParentAlterStatement();
            _alignments.GetAlignmentSet(alterStatementFragment)
                .GetBreakerWithName("Clause")
                .BreakOn(clauseToken);
            if (fragment.WithNoPopulation)
            {
                FormatWithNoPopulation(fragment, clauseToken);
            }
        }

        public void ProvideFor(AddAlterFullTextIndexAction fragment)
        {
            // A reverse search again, taking the last ADD in the parent's tokens.
            var clauseToken = _alignments.FragmentStack.Parent
                .GetNonWhitespaceTokensReversed()
                .FirstTokenOfType(TSqlTokenType.Add);
            var alterStatementFragment = GetParentAlterStatement();
            _alignments.GetAlignmentSet(alterStatementFragment)
                .GetBreakerWithName("Clause")
                .BreakOn(clauseToken);

            _listRuleProvider.AlignTo(fragment.Columns, clauseToken, true);

            if (fragment.WithNoPopulation)
            {
                FormatWithNoPopulation(fragment, clauseToken);
            }

            // ContainingParentheses gives the start and end tokens around the added columns. Those
            // parentheses are aligned relative to ADD.
            var fullTokenRangeBetweenParentheses = fragment.ContainingParentheses();
            _parenthesisRuleProvider.AlignTo(
                fullTokenRangeBetweenParentheses.Start,
                fullTokenRangeBetweenParentheses.End,
                fragment,
                clauseToken
            );
        }

        /// <summary>
        /// Breaks before the action's WITH. It then aligns the set keyed by WITH left-aligned to
        /// the clause keyword and indents it by a tab. For example, in DROP (c) WITH NO POPULATION,
        /// WITH starts a new line one tab in from DROP.
        /// </summary>
        private void FormatWithNoPopulation(
            TSqlFragment fragment,
            TSqlParserToken clauseToken
        )
        {
            var firstToken = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.With);
            var alterStatementFragment = GetParentAlterStatement();
            _alignments.GetAlignmentSet(alterStatementFragment)
                .GetBreakerWithName("Clause")
                .BreakOn(firstToken);

            // The WITH token itself is used as the key of a new or existing alignment set.
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(firstToken);
            alignmentSet.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
            alignmentSet.IndentByTab(_options);
        }

        private void BreakOnSet()
        {
            var setToken = _alignments.FragmentStack.Parent.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Set);
            var alterStatementFragment = GetParentAlterStatement();
            _alignments.GetAlignmentSet(alterStatementFragment)
                .GetBreakerWithName("Clause")
                .BreakOn(setToken);
        }

        /// <summary>
        /// Throws when no AlterFullTextIndexStatement is on the fragment stack, so the action
        /// providers only work while nested in that statement.
        /// </summary>
        private TSqlFragment GetParentAlterStatement()
        {
            return _alignments.FragmentStack.FirstOfTypeOrThrow(
                typeof(AlterFullTextIndexStatement)
            );
        }
    }
}
