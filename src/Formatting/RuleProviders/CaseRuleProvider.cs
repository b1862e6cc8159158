/*
 * Lays out simple and searched CASE expressions through one generic routine that walks the WHEN
 * clauses in order and then the optional ELSE. It creates two chop-always break rules. One covers
 * the whole expression and is used for WHEN, ELSE and END. The other covers the WHEN-through-ELSE
 * result range. Options decide which tokens each rule breaks on. Alignment of WHEN, results and
 * ELSE is delegated to CaseExpressionRuleProvider, using the CASE token and an anchor token as
 * references. Trailing comments can join one vertically linked group, and END is placed last.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CaseRuleProvider : IRuleProvider<SimpleCaseExpression>, IRuleProvider<SearchedCaseExpression>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public CaseRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(SearchedCaseExpression fragment)
        {
            Format(fragment, fragment.WhenClauses);
        }

        public void ProvideFor(SimpleCaseExpression fragment)
        {
            Format(fragment, fragment.WhenClauses);
        }

        private void Format<TWhenClause>(CaseExpression fragment, 
            IList<TWhenClause> whenClauses) where TWhenClause : WhenClause
        {
            var caseToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Case);
            // One alignment set spans all WHEN clauses and collects the vertically linked points
            // used below to line up trailing comments.
            var allWhensRange = TokenRange.CreateFromFragments(whenClauses);
            var alignSet = _alignments.GetOrCreateAlignmentSet(allWhensRange);
            var whenAlignments = alignSet.AddVerticallyLinkedTokens();
            // Collapsing is optional; the configured character count is passed to the collapse
            // setting of the whole CASE.
            if (_options.CollapseCaseExpressionIfShort)
            {
                _alignments.GetOrCreateAlignmentSet(fragment)
                    .SetCollapse(_options.CollapseCaseIfShortCharacterCount);
            }

            // This breaker handles the WHEN, ELSE and END lines; the tokens it actually breaks on
            // are chosen below.
            var breakerFirstTokenWhen = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(BreakType.ChopAlways);
            var breakerThen = _alignments.GetOrCreateAlignmentSet(GetBreakerRangeForThenClauses(fragment, whenClauses)).AddBreakRule(BreakType.ChopAlways);
            // This is the anchor for WHEN and ELSE alignment. In a simple CASE it starts as the
            // input expression's first token. It becomes the first WHEN when that WHEN stays on
            // the CASE line. In a searched CASE whose first WHEN moves to a new line, it stays
            // null.
            TSqlParserToken whenToken = null;

            var simpleCaseExpression = fragment as SimpleCaseExpression;
            if (simpleCaseExpression != null)
            {

                whenToken = simpleCaseExpression.InputExpression
                    .GetNonWhitespaceTokens()
                    .FirstNonComment();
                _alignments.GetOrCreateAlignmentSet(whenToken).SetWhitespace(0, true, false, false);
            }

            // Both tokens are overwritten on every pass. After the loop they hold the last WHEN
            // keyword and the first token of the last condition, and the ELSE and END handling
            // uses those values.
            TSqlParserToken previousWhenStartToken = null;
            TSqlParserToken previousThenWhenToken = null;

            foreach (TWhenClause whenClause in whenClauses)
            {
                previousThenWhenToken = whenClause
                    .GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.When);

                previousWhenStartToken = whenClause.GetNonWhitespaceTokensAfterToken(previousThenWhenToken)
                    .FirstNonComment();

                _alignments.GetOrCreateAlignmentSet(previousWhenStartToken).SetWhitespace(0, true, false, false);

                // Only the first WHEN can stay on the CASE line, and only when
                // ShouldPlaceFirstWhenOnNewLine returns false; it then becomes the alignment
                // anchor. Every other WHEN becomes a break point of the chop-always rule.
                if (whenClause == whenClauses.First() && !ShouldPlaceFirstWhenOnNewLine(fragment, previousThenWhenToken))
                {
                    whenToken = previousThenWhenToken;
                }
                else
                {
                    breakerFirstTokenWhen.BreakOn(previousThenWhenToken);
                }

                var resultFragment = whenClause.ThenExpression;
                var thenToken = resultFragment.GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment().IfOfType(TSqlTokenType.Then);


                _alignments.GetOrCreateAlignmentSet(thenToken)
                    .SetWhitespace(new BeforeAndAfter(true));
                var firstToken = resultFragment.GetNonWhitespaceTokens().FirstNonComment();
                // PreferBreakToken receives THEN and the result's first token; the token it
                // returns is where the result line breaks and what it aligns to.
                var layoutToken = OptionHelpers.PreferBreakToken(_options.PreferBreakBeforeThenKeyword,
                    thenToken, firstToken);

                var caseExpressionProvider = new CaseExpressionRuleProvider(_alignments, _options);
                caseExpressionProvider.AlignCaseWhenElse(caseToken, previousThenWhenToken, whenToken);
                caseExpressionProvider.AlignCaseExpression(previousThenWhenToken, previousWhenStartToken, layoutToken);

                _alignments.GetOrCreateAlignmentSet(resultFragment)
                    .AddBreakRule(BreakType.SimpleWrap)
                    .BreakOn(layoutToken);
                // The layout token joins the chop-always result breaker only under these options;
                // otherwise only the simple-wrap rule above can break there.
                if (_options.PlaceCaseExpressionOnNewLine || _options.PreferBreakBeforeThenKeyword)
                {
                    breakerThen.BreakOn(layoutToken);
                }

                // When both options are set and results are not aligned to the WHEN expression,
                // the result's first token also gets an alignment and a chop-always break point,
                // in addition to the layout token.
                if (_options.PlaceCaseExpressionOnNewLine && _options.PreferBreakBeforeThenKeyword &&
                    _options.CaseExpressionAlignment != CaseExpressionAlignment.ToWhenExpression)
                {
                    caseExpressionProvider.AlignCaseExpression(previousThenWhenToken, previousWhenStartToken, firstToken);
                    breakerThen.BreakOn(firstToken);
                }

                if (_options.VerticallyAlignListItemComments)
                {
                    // Only a comment that is the first non-whitespace token after the clause is
                    // aligned; the null check skips clauses that are not followed by a comment.
                    var commentToken = whenClause
                        .GetNonWhitespaceTokensAfterFragment()
                        .FirstOrDefault()
                        .IfComment();
                    if (commentToken != null)
                    {
                        whenAlignments.AddAlignmentPoint(commentToken);
                    }
                }

                _alignments.GetOrCreateAlignmentSet(whenClause.ThenExpression)
                    .SetWhitespace(0, true, false, false);
            }

            if (fragment.ElseExpression != null)
            {
                var elseTokenBefore = fragment.ElseExpression
                    .GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Else);
                var elseResultStart = fragment.ElseExpression
                    .GetNonWhitespaceTokens().FirstNonComment();
                var caseProvider = new CaseExpressionRuleProvider(_alignments, _options);
                // Without AlignCaseElseToWhen, ELSE is left-aligned to CASE; otherwise it uses the
                // same anchor as the WHEN clauses.
                if (!_options.AlignCaseElseToWhen)
                {
                    _alignments.GetOrCreateAlignmentSet(elseTokenBefore)
                        .SetRelativeAlignment(caseToken, AlignmentType.LeftAligned);
                }
                else
                {
                    caseProvider.AlignCaseWhenElse(caseToken, elseTokenBefore, whenToken);
                }

                if (_options.PlaceCaseElseOnNewLine)
                {
                    breakerFirstTokenWhen.BreakOn(elseTokenBefore);
                }

                _alignments.GetOrCreateAlignmentSet(fragment.ElseExpression)
                    .AddBreakRule(BreakType.SimpleWrap)
                    .BreakOn(elseResultStart);

                // The ELSE result is aligned relative to the last WHEN's condition start, which is
                // kept from the loop.
                caseProvider.AlignCaseExpression(elseTokenBefore, previousWhenStartToken, elseResultStart);

                // The ELSE result joins the result breaker only when results and ELSE both go on
                // new lines and results are not aligned to the WHEN expression.
                if (_options.PlaceCaseExpressionOnNewLine && _options.PlaceCaseElseOnNewLine &&
                    _options.CaseExpressionAlignment != CaseExpressionAlignment.ToWhenExpression)
                {
                    breakerThen.BreakOn(elseResultStart);
                }

                if (_options.VerticallyAlignListItemComments)
                {
                    var commentToken = fragment.ElseExpression
                        .GetNonWhitespaceTokensAfterFragment()
                        .FirstOrDefault()
                        .IfComment();
                    if (commentToken != null)
                    {
                        whenAlignments.AddAlignmentPoint(commentToken);
                    }
                }


                _alignments.GetOrCreateAlignmentSet(fragment.ElseExpression)
                    .SetWhitespace(0, true, false, false);
            }

            // END is aligned against the last WHEN keyword, not the first.
            AlignEndToken(fragment, caseToken, previousThenWhenToken, breakerFirstTokenWhen);
        }

        private bool ShouldPlaceFirstWhenOnNewLine(CaseExpression fragment, TSqlParserToken whenToken)
        {
            var tokenBeforeWhen =
                fragment.GetNonWhitespaceTokensBeforeToken(whenToken)
                .FirstOrDefault();
            // A comment before WHEN that sits on an earlier line forces WHEN onto a new line
            // whatever the option says. For example, with CASE followed by a line comment and WHEN
            // on the next line, the break is kept.
            if (tokenBeforeWhen.IsComment() &&
                TSqlTokenHelpers.LineDifference(whenToken, tokenBeforeWhen) > 0)
            {
                return true;
            }

            switch (_options.PlaceCaseFirstWhenOnNewLine)
            {
                case CasePlaceFirstWhenOnNewLine.Always:
                    return true;
                // Under this setting, only a simple CASE, which has an input expression, gets its
                // first WHEN on a new line.
                case CasePlaceFirstWhenOnNewLine.IfTheresAnInputExpression:
                    return fragment is SimpleCaseExpression;
                default:
                    return false;
            }
        }

        private static TokenRange GetBreakerRangeForThenClauses<TWhenClause>(CaseExpression fragment,
            IEnumerable<TWhenClause> whenClauses) where TWhenClause : WhenClause
        {
            // The range starts at the WHEN clauses. When there is an ELSE, the range is stretched
            // to the last non-comment token of the ELSE expression, so the ELSE result falls under
            // the same breaker.
            var allThenRange = whenClauses.AsTokenRange();
            if (fragment.ElseExpression != null)
            {
                var elseStart =
                    fragment.ElseExpression.GetNonWhitespaceTokensReversed()
                    .FirstNonComment();
                allThenRange = new TokenRange(allThenRange.Start, elseStart);
            }

            return allThenRange;
        }

        private void AlignEndToken(CaseExpression fragment, TSqlParserToken caseToken, 
            TSqlParserToken whenToken, BreakRule breaker)
        {
            var endToken = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.End);
            // A CaseEndAlignment value other than these three leaves END without any relative
            // alignment.
            switch (_options.CaseEndAlignment)
            {
                case CaseEndAlignment.ToCase:
                    _alignments.GetOrCreateAlignmentSet(endToken)
                        .SetRelativeAlignment(caseToken, AlignmentType.LeftAligned);
                    break;
                case CaseEndAlignment.ToWhen:
                    _alignments.GetOrCreateAlignmentSet(endToken)
                        .SetRelativeAlignment(whenToken, AlignmentType.LeftAligned);
                    break;
                case CaseEndAlignment.RightAlignedToWhen:
                    _alignments.GetOrCreateAlignmentSet(endToken)
                        .SetRelativeAlignment(whenToken, AlignmentType.RightAligned);
                    break;
            }
            // END breaks onto its own line only through the shared WHEN/ELSE breaker, and only
            // when PlaceCaseEndOnNewLine is set.
            if (_options.PlaceCaseEndOnNewLine)
            {
                breaker.BreakOn(endToken);
            }
        }
    }
}
