/*
 * Attaches layout rules to statements that can start with a WITH prefix of common table
 * expressions or XML namespaces. For the statement itself, it sets the line gap after the
 * semicolons that end the statement before it, and breaks on the OPTION keyword, aligning the hint
 * list to the statement's start. For the WITH prefix, it aligns the CTE list to a clause token
 * picked by GetClauseToken, and aligns the XML namespace list to WITH with a break after its
 * closing bracket. GetClauseToken reads the shared fragment stack and expects an enclosing
 * StatementWithCtesAndXmlNamespaces to be on it.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class StatementWithCtesAndXmlNamespacesRuleProvider : IRuleProvider<StatementWithCtesAndXmlNamespaces>,
                                                                   IRuleProvider<WithCtesAndXmlNamespaces>
    {
        private readonly AlignmentSets _alignments;
        private readonly ListRuleProvider _cteListRuleProvider;
        private readonly ParenthesisedListRuleProvider _optimiserHintsParenthesisedListRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public StatementWithCtesAndXmlNamespacesRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            // Built once and reused for every CTE list in this provider, with BreakType.Never as
            // its break type.
            _cteListRuleProvider = new ListRuleProvider(_alignments, _options, BreakType.Never, null, false);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
            // A separate provider built for constraint-style option lists, used here only for the
            // OPTION (...) hint list.
            _optimiserHintsParenthesisedListRuleProvider =
                ParenthesisedListRuleProvider.ForConstraintOptions(_alignments, _options);
        }

        public void ProvideFor(StatementWithCtesAndXmlNamespaces fragment)
        {
            // The clause break rule is created before any early path so it is available to the
            // OPTION handling below.
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            // Despite its name, this holds the semicolon token directly before the statement, or
            // null when the nearest non-whitespace token is anything else.
            var previousStatement =
                fragment.GetNonWhitespaceTokensBeforeFragment().FirstOrDefault().IfOfType(TSqlTokenType.Semicolon);
            if (previousStatement != null)
            {
                // Spacing is only set when the token before that semicolon is also a semicolon, so
                // two back-to-back semicolons must precede the statement.
                var previousSemiColon =
                    fragment.GetNonWhitespaceTokensBeforeToken(previousStatement).FirstOrDefault()
                        .IfOfType(TSqlTokenType.Semicolon);
                if (previousSemiColon != null)
                {
                    // With preservation off and NumberOfEmptyLinesBetweenStatements = 1, the
                    // required difference is 2, one more than the number of empty lines asked for;
                    // with preservation on, the existing gap between the two semicolons is reused.
                    var requiredLineDifference = _options.PreserveLineSpacingBetweenStatements
                        ? previousStatement.LineDifference(previousSemiColon)
                        : _options.NumberOfEmptyLinesBetweenStatements + 1;
                    // The gap is applied to the alignment set of the nearer semicolon, not to the
                    // statement fragment.
                    _alignments.GetOrCreateAlignmentSet(previousStatement)
                        .SetWhitespace(requiredLineDifference);
                }
            }

            if (fragment.OptimizerHints.Any())
            {
                // The OPTION keyword is searched for among the tokens before the hint list, and
                // the clause break rule breaks on it.
                var clause = fragment.OptimizerHints.GetNonWhitespaceTokensBeforeFragment<OptimizerHint>()
                    .FirstTokenOfType(TSqlTokenType.Option);
                breakRule.BreakOn(clause);
                // Hints are aligned to the statement's first non-comment token, so their indent
                // follows the start of the statement rather than OPTION.
                _optimiserHintsParenthesisedListRuleProvider.AlignListTo(
                    fragment.OptimizerHints,
                    fragment.GetNonWhitespaceTokens().FirstNonComment());
            }
        }

        public void ProvideFor(WithCtesAndXmlNamespaces fragment)
        {
            if (fragment.CommonTableExpressions.Any())
            {
                // The anchor may be WITH or a semicolon before it, depending on the rules in
                // GetClauseToken.
                var clauseToken = GetClauseToken(_alignments.FragmentStack);

                // WITH must be pointed to by the CTE list
                _cteListRuleProvider.AlignTo(fragment.CommonTableExpressions, clauseToken, true);
            }

            if (fragment.XmlNamespaces != null)
            {
                // This break rule belongs to the WITH prefix fragment, separate from the
                // statement's own clause break rule.
                var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
                var clause = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                _parenthesisedListRuleProvider.AlignListTo(
                    fragment.XmlNamespaces.XmlNamespacesElements,
                    clause);
                // The first non-comment token after the namespace list is taken as the closing
                // bracket, and the break rule breaks on it so the rest of the prefix starts apart
                // from the list.
                var bracketCloseToken = fragment.XmlNamespaces.GetNonWhitespaceTokensAfterFragment().FirstNonComment();
                breakRule.BreakOn(bracketCloseToken);
            }
        }

        /// <summary>
        ///     Get token of clause that the with ctes are associated with.
        ///     Eg: WITH is the clause in "WITH FOO AS (SELECT bar FROM foobar) SELECT baz FROM bark"
        /// </summary>
        public static TSqlParserToken GetClauseToken(FragmentStack fragmentStack)
        {
            // Uses the nearest enclosing statement on the stack, not the fragment being formatted.
            var fragmentWithCteContext =
                fragmentStack.FirstParentOfType<StatementWithCtesAndXmlNamespaces>();
            var with = fragmentWithCteContext.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
            // May be the semicolon ending an earlier statement when the WITH is written as
            // ";WITH".
            var potentialSemicolon =
                fragmentWithCteContext.GetNonWhitespaceTokensBeforeToken(with).FirstNonComment();

            // If we're fixing a nested statement, then we need to consider the outer statement before point the CTE to the ';'
            if (fragmentStack.PreviousStatement != null)
            {
                // Nested case: the semicolon becomes the anchor only when the token before it is
                // another semicolon or there is no token before it at all; otherwise control falls
                // through to WITH.
                var semicolonPreviousStatement = potentialSemicolon
                    .IfOfType(TSqlTokenType.Semicolon);
                if (semicolonPreviousStatement != null)
                {
                    var tokenBeforeSemiColon =
                        fragmentWithCteContext.GetNonWhitespaceTokensBeforeToken(semicolonPreviousStatement)
                            .FirstNonComment();
                    if (tokenBeforeSemiColon.IfOfType(TSqlTokenType.Semicolon) != null ||
                        tokenBeforeSemiColon == null)
                    {
                        return semicolonPreviousStatement;
                    }
                }
            }
            else
            {
                // Top-level case: for "SELECT 1 ;WITH x AS (...)" the anchor is ';', but for
                // "BEGIN ;WITH x AS (...)" the token before ';' is BEGIN and WITH is returned
                // instead.
                var semicolonCurrentStatement = potentialSemicolon.IfOfType(TSqlTokenType.Semicolon);
                if (semicolonCurrentStatement != null)
                {
                    var tokenBeforeSemiColon = fragmentWithCteContext.GetNonWhitespaceTokensBeforeToken(
                            semicolonCurrentStatement)
                        .FirstNonComment();

                    if (tokenBeforeSemiColon != null && tokenBeforeSemiColon.IsOfType(TSqlTokenType.Begin))
                    {
                        return with;
                    }

                    return semicolonCurrentStatement;
                }
            }

            // Reached when no semicolon precedes WITH, or when the nested-case checks do not pick
            // the semicolon.
            return with;
        }
    }
}
