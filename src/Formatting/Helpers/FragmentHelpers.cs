/*
 * Extension methods that read and rewrite the token span of ScriptDom fragments, where a span is
 * the pair FirstTokenIndex and LastTokenIndex into the fragment's ScriptTokenStream. Most methods
 * share a few private iterators that walk a stream range forwards or backwards and skip only
 * whitespace, so comments still appear in their results. The public searches build on those
 * iterators, and the Populate, Shift and FixUp methods use them to find a token and then store its
 * index as a new start or end. Spans are only meaningful inside the stream they index, so a donor
 * fragment, a token or a fake fragment must come from the same ScriptTokenStream as the fragment
 * being changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Visitors;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers
{
    public static class FragmentHelpers
    {
        /// <summary>
        /// An index of -1 at either end means the parser gave the fragment no position, and the
        /// methods that index the stream need this to be true first.
        /// </summary>
        public static bool HasTokenInformation(this TSqlFragment fragment)
        {
            return fragment.FirstTokenIndex != -1 &&
                   fragment.LastTokenIndex != -1;
        }

        /// <summary>
        /// A fragment with no token information returns false here instead of comparing two -1
        /// values and reporting true.
        /// </summary>
        public static bool StartTokenIsEndToken(this TSqlFragment fragment)
        {
            if (!fragment.HasTokenInformation())
            {
                return false;
            }

            return fragment.FirstTokenIndex == fragment.LastTokenIndex;
        }

        /// <summary>
        /// Sets the fragment to the parentheses that its children contain. The visitor's first and
        /// last tokens are the starting point, and the search runs inward from them.
        /// </summary>
        public static void PopulateTokenInformationFromContainedParentheses(this TSqlFragment fragment)
        {
            // The visitor's first and last tokens come from walking the children; the fragment's
            // own indices are not read before they are overwritten below.
            var visitor = new FragmentChildrenVisitor();
            fragment.Accept(visitor);

            var start = visitor.FirstToken;
            var end = visitor.LastToken;

            if (start.TokenType != TSqlTokenType.LeftParenthesis)
            {
                // The forward search is not limited to the fragment, so it returns the first '('
                // found anywhere after the visitor's first token.
                start = fragment
                        .GetNonWhitespaceTokensAfterToken(start)
                        .FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            }

            if (end.TokenType != TSqlTokenType.RightParenthesis)
            {
                // The backward search walks toward the start of the script, so it finds the
                // nearest ')' before the visitor's last token.
                end = fragment
                    .GetNonWhitespaceTokensBeforeToken(end)
                    .FirstTokenOfType(TSqlTokenType.RightParenthesis);
            }

            fragment.FirstTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(start);
            fragment.LastTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(end);
        }

        /// <summary>
        /// Collapses the span onto one token, so the first and last index are the same, for example
        /// both 7 when the token sits at position 7.
        /// </summary>
        public static void PopulateTokenInformationFromToken(this TSqlFragment fragment, TSqlParserToken token)
        {
            var index = fragment.ScriptTokenStream.BinaryIndexOf(token);
            fragment.FirstTokenIndex = index;
            fragment.LastTokenIndex = index;
        }

        /// <summary>
        /// Moves a cursor forward through the parent's tokens: the search begins after lastToken,
        /// and lastToken is then moved to the match. Calling this again on the next child therefore
        /// continues from that point, and the order of calls must follow the order in the source.
        /// </summary>
        public static void PopulateTokenInformationFromToken(this TSqlFragment fragment,
                                                             TSqlFragment parentFragment, ref TSqlParserToken lastToken, params string[] identifiers)
        {
            // The search is unconstrained, so it may reach past the parent's end; the parent only
            // supplies the stream and the starting cursor.
            var identifierToken = parentFragment
                .GetNonWhitespaceTokensAfterToken(lastToken)
                .FirstIdentifierToken(identifiers);

            lastToken = identifierToken;

            // lastToken has just been set to identifierToken, so this range covers exactly one
            // token.
            fragment.PopulateTokenInformationFromTokenRange(new TokenRange(identifierToken, lastToken));
        }

        /// <summary>
        /// This overload works like the identifier overload, but it matches the first token of any
        /// of the given types and leaves the cursor on that token.
        /// </summary>
        public static void PopulateTokenInformationFromToken(this TSqlFragment fragment,
                                                             TSqlFragment parentFragment, ref TSqlParserToken lastToken, params TSqlTokenType[] tokenTypes)
        {
            var firstToken = parentFragment
                .GetNonWhitespaceTokensAfterToken(lastToken)
                .FirstTokenOfType(tokenTypes);

            lastToken = firstToken;

            fragment.PopulateTokenInformationFromTokenRange(new TokenRange(firstToken, firstToken));
        }

        /// <summary>
        /// Copies indices and not tokens, so the donor must index the same ScriptTokenStream for
        /// the copied span to point at the same text.
        /// </summary>
        public static void PopulateTokenInformationFromFragment(this TSqlFragment fragment, TSqlFragment donorFragment)
        {
            fragment.FirstTokenIndex = donorFragment.FirstTokenIndex;
            fragment.LastTokenIndex = donorFragment.LastTokenIndex;
        }

        internal static void PopulateTokenInformationFromTokenRange(this TSqlFragment fragment,
                                                                    TokenRange tokenRange)
        {
            fragment.FirstTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(tokenRange.Start);
            fragment.LastTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(tokenRange.End);
        }

        /// <summary>
        /// Spans an option written as name, operator, value. The value is the second non-whitespace
        /// token after the name, so in "X = 5" the tokens after X are '=' at position 0 and '5' at
        /// position 1, and the span becomes X..5. A comment between them counts as one of those
        /// positions.
        /// </summary>
        public static void PopulateTokenInformationForOption(this TSqlFragment fragment,
                                                             TSqlFragment parentFragment, params string[] identifiers)
        {
            // The name is searched from the parent's first token and is the first matching
            // identifier within the parent's span.
            var optionIndentifierToken = parentFragment.GetNonWhitespaceTokens()
                .FirstIdentifierToken(identifiers);
            var nextToken = parentFragment.GetNonWhitespaceTokensAfterToken(optionIndentifierToken)
                                          .ElementAtOrDefault(1);

            fragment.PopulateTokenInformationFromTokenRange(new TokenRange(optionIndentifierToken, nextToken));
        }

        /// <summary>
        /// The same two-tokens-after rule as above, starting from a token the caller has already
        /// located.
        /// </summary>
        public static void PopulateTokenInformationForOption(this TSqlFragment fragment,
                                                             TSqlFragment parentFragment, TSqlParserToken firstToken)
        {
            var nextToken = parentFragment.GetNonWhitespaceTokensAfterToken(firstToken)
                                          .ElementAtOrDefault(1);

            fragment.PopulateTokenInformationFromTokenRange(new TokenRange(firstToken, nextToken));
        }

        /// <summary>
        /// Moves the start to the nearest non-comment token before the current start and skips over
        /// whitespace and comments.
        /// </summary>
        public static void ShiftFragmentStartBackByOne(this TSqlFragment fragment)
        {
            var extraToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                                 .FirstNonComment();
            fragment.FirstTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(extraToken);
        }

        /// <summary>
        /// Widens a fragment that covers only the value of "name = value" so that it starts at the
        /// name. If there is no token information it returns without changes.
        /// </summary>
        public static void FixUpOptionFragmentStart(this TSqlFragment fragment)
        {
            if (!fragment.HasTokenInformation())
            {
                return;
            }

            // If the second non-whitespace token is already '=', the fragment already begins with
            // the option name and nothing changes.
            var optionToken = fragment.GetNonWhitespaceTokens()
                                      .ElementAtOrDefault(1)
                                      .IfOfType(TSqlTokenType.EqualsSign);

            if (optionToken == null)
            {
                // Only the token right before the fragment is checked, so for the value "5" in "X
                // = 5" that token is '='.
                optionToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                                      .FirstNonComment()
                                      .IfOfType(TSqlTokenType.EqualsSign);

                if (optionToken != null)
                {
                    // The start first moves to '=' and then back by one more non-comment token,
                    // which is X in the example, so the span becomes X..5.
                    fragment.ShiftFragmentStartToToken(optionToken);
                    fragment.ShiftFragmentStartBackByOne();
                }
            }
        }

        /// <summary>
        /// The counterpart of FixUpOptionFragmentStart for a fragment that covers only the name.
        /// Unlike that method it throws when there is no token information.
        /// </summary>
        public static void FixUpOptionFragmentEnd(this TSqlFragment fragment)
        {
            if (!fragment.HasTokenInformation())
            {
                throw new ArgumentException("Can't fix up option end, there is no token information.");
            }

            // Any '=' inside the span means the value is already included.
            var optionToken = fragment.GetNonWhitespaceTokens()
                                      .FirstTokenOfType(TSqlTokenType.EqualsSign);

            if (optionToken == null)
            {
                // Unlike the start fix-up, this takes the first '=' anywhere after the fragment.
                // The end moves to it and then forward one non-comment token, so the name "X" in
                // "X = 5" becomes X..5.
                optionToken = fragment.GetNonWhitespaceTokensAfterFragment()
                                      .FirstTokenOfType(TSqlTokenType.EqualsSign);

                if (optionToken != null)
                {
                    fragment.ShiftFragmentEndToToken(optionToken);
                    fragment.ShiftFragmentEndForwardByOne();
                }
            }
        }

        /// <summary>
        /// Reads the token at FirstTokenIndex directly, so the fragment must have token
        /// information. If that token already matches, the start stays where it is. Otherwise the
        /// start moves back to the nearest preceding token of one of the types.
        /// </summary>
        public static void ShiftFragmentStartToToken(this TSqlFragment fragment, params TSqlTokenType[] tokenTypes)
        {
            if (fragment.ScriptTokenStream[fragment.FirstTokenIndex].IsOfType(tokenTypes))
            {
                return;
            }

            var tokenBefore = fragment.GetNonWhitespaceTokensBeforeFragment()
                                      .FirstTokenOfType(tokenTypes);

            fragment.FirstTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(tokenBefore);
        }

        /// <summary>
        /// This works like the type-based overload but matches identifier text, and it also assumes
        /// the fragment has token information.
        /// </summary>
        public static void ShiftFragmentStartToToken(this TSqlFragment fragment, params string[] identifiers)
        {
            if (fragment.ScriptTokenStream[fragment.FirstTokenIndex].IsOfType(identifiers))
            {
                return;
            }

            var tokenBefore = fragment.GetNonWhitespaceTokensBeforeFragment()
                                      .FirstIdentifierToken(identifiers);

            fragment.FirstTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(tokenBefore);
        }

        public static void ShiftFragmentStartToToken(this TSqlFragment fragment, TSqlParserToken token)
        {
            fragment.FirstTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(token);
        }

        /// <summary>
        /// Takes the fragment's last non-comment token and moves the end to the nearest non-comment
        /// token before it. In "a , b" ending at b, the end becomes ','.
        /// </summary>
        public static void ShiftFragmentEndBackByOne(this TSqlFragment fragment)
        {
            var extraToken = fragment.GetNonWhitespaceTokensBeforeToken(fragment.GetNonWhitespaceTokensReversed()
                                                                                .FirstNonComment())
                                     .FirstNonComment();

            fragment.LastTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(extraToken);
        }

        /// <summary>
        /// Counts non-whitespace tokens after the fragment's last non-comment token and starts
        /// counting at one, so 1 picks the next token and 2 picks the one after it. Comments are
        /// counted here, because only the anchor token is chosen with FirstNonComment.
        /// </summary>
        public static void ShiftFragmentEndForwardBy(this TSqlFragment fragment, int tokensToShiftBy)
        {
            var extraToken = fragment.GetNonWhitespaceTokensAfterToken(
                                         fragment.GetNonWhitespaceTokensReversed()
                                                 .FirstNonComment())
                                     .ElementAtOrDefault(tokensToShiftBy -1);
            fragment.LastTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(extraToken);
        }

        public static void ShiftFragmentEndForwardByOne(this TSqlFragment fragment)
        {
            // This starts right after LastTokenIndex, while ShiftFragmentEndForwardBy starts from
            // the last non-comment token inside the span.
            var extraToken = fragment.GetNonWhitespaceTokensAfterFragment().FirstNonComment();
            fragment.LastTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(extraToken);
        }

        public static void ShiftFragmentEndToToken(this TSqlFragment fragment, TSqlParserToken token)
        {
            fragment.LastTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(token);
        }

        /// <summary>
        /// This requires token information. If the current last token already matches, the end
        /// stays. Otherwise it moves to the first matching token after the fragment.
        /// </summary>
        public static void ShiftFragmentEndToToken(this TSqlFragment fragment, params TSqlTokenType[] tokenTypes)
        {
            if (fragment.ScriptTokenStream[fragment.LastTokenIndex].IsOfType(tokenTypes))
            {
                return;
            }

            var tokenAfter = fragment.GetNonWhitespaceTokensAfterFragment()
                                     .FirstTokenOfType(tokenTypes);

            fragment.LastTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(tokenAfter);
        }

        /// <summary>
        /// When no identifier matches after the fragment, the end is left as it was.
        /// </summary>
        public static void ShiftFragmentEndToToken(this TSqlFragment fragment, params string[] identifiers)
        {
            if (fragment.ScriptTokenStream[fragment.LastTokenIndex].IsOfType(identifiers))
            {
                return;
            }

            var tokenAfter = fragment.GetNonWhitespaceTokensAfterFragment()
                                     .FirstIdentifierToken(identifiers);

            if (tokenAfter != null)
            {
                fragment.LastTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(tokenAfter);
            }
        }

        /// <summary>
        /// Builds a FakeFragment over the given stream that spans the range's start and end tokens.
        /// </summary>
        internal static TSqlFragment AsFakeFragment(this TokenRange tokenRange,
                                                     IList<TSqlParserToken> scriptTokenStream)
        {
            return new FakeFragment(scriptTokenStream, tokenRange.Start, tokenRange.End);
        }

        /// <summary>
        /// Collects the operator tokens of a boolean tree in source order, because each left
        /// subtree is visited before its right subtree.
        /// </summary>
        public static IEnumerable<TSqlParserToken> GetOperatorTokens(this BooleanExpression fragment)
        {
            var operatorTokens = new List<TSqlParserToken>();
            fragment.GetOperatorTokens(operatorTokens);
            return operatorTokens;
        }

        private static void GetOperatorTokens(this BooleanExpression fragment,
                                              IList<TSqlParserToken> operatorTokens)
        {
            // The three casts are checked one after another. A node that is none of these types
            // adds nothing, so NOT, IS NULL and similar leaves give no tokens.
            var binaryExpression = fragment as BooleanBinaryExpression;

            if (binaryExpression != null)
            {
                binaryExpression.FirstExpression.GetOperatorTokens(operatorTokens);
                binaryExpression.SecondExpression.GetOperatorTokens(operatorTokens);
            }

            var comparisonExpression = fragment as BooleanComparisonExpression;

            if (comparisonExpression != null)
            {
                // The operator is taken as the first non-comment token after the left operand, so
                // in "a >= b" this yields '>=' and skips any whitespace or comment after a.
                var operatorToken = comparisonExpression.FirstExpression
                                                        .GetNonWhitespaceTokensAfterFragment()
                                                        .FirstNonComment();
                operatorTokens.Add(operatorToken);
            }

            var parenthesisExpression = fragment as BooleanParenthesisExpression;

            if (parenthesisExpression != null)
            {
                parenthesisExpression.Expression.GetOperatorTokens(operatorTokens);
            }
        }

        /// <summary>
        /// Lazily yields every token in the span with both ends included, and this includes
        /// whitespace and comments.
        /// </summary>
        public static IEnumerable<TSqlParserToken> GetAllTokens(this TSqlFragment fragment)
        {
            for (var index = fragment.FirstTokenIndex; index <= fragment.LastTokenIndex; index++)
            {
                yield return fragment.ScriptTokenStream[index];
            }
        }

        /// <summary>
        /// The list must be non-empty and ordered by position. The span runs from the first item's
        /// start to the last item's end, so tokens between items, such as commas, are included.
        /// </summary>
        public static IEnumerable<TSqlParserToken> GetAllTokens<TFragment>(this IList<TFragment> fragments) where TFragment : TSqlFragment
        {
            for (var index = fragments.First().FirstTokenIndex; index <= fragments.Last().LastTokenIndex; index++)
            {
                yield return fragments.First().ScriptTokenStream[index];
            }
        }

        /// <summary>
        /// Extends the span backward to the nearest preceding token of the given type, for example
        /// a keyword before an expression, and keeps the fragment's last non-comment token as the
        /// end. The fragment itself is not changed; a new fake fragment is returned.
        /// </summary>
        public static TSqlFragment AsFakeFragmentWithStart(this TSqlFragment fragment,
                                                           TSqlTokenType tokenType)
        {
            var startToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                                     .FirstTokenOfType(tokenType);

            var endToken = fragment.GetNonWhitespaceTokensReversed()
                                   .FirstNonComment();

            return new TokenRange(startToken, endToken).AsFakeFragment(
                fragment.ScriptTokenStream);
        }

        public static TSqlFragment AsFakeFragmentWithStart(this TSqlFragment fragment,
                                                           string identifier)
        {
            var startToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                                     .FirstIdentifierToken(identifier);

            var endToken = fragment.GetNonWhitespaceTokensReversed()
                                   .FirstNonComment();

            return new TokenRange(startToken, endToken).AsFakeFragment(
                fragment.ScriptTokenStream);
        }

        /// <summary>
        /// For a non-empty list, the end is the last non-comment token of the final item and the
        /// start is the token the caller supplies.
        /// </summary>
        public static TSqlFragment AsFakeFragmentWithStart<TFragmentType>(this IList<TFragmentType> fragments,
                                                                          TSqlParserToken startToken)
            where TFragmentType : TSqlFragment
        {
            var endToken = fragments.GetNonWhitespaceTokensReversed()
                                   .FirstNonComment();

            return new TokenRange(startToken, endToken).AsFakeFragment(fragments.First().ScriptTokenStream);
        }

        /// <summary>
        /// Containment includes both ends, so a fragment contains itself. A null on either side
        /// gives false.
        /// </summary>
        public static bool Contains(this TSqlFragment parent, TSqlFragment child)
        {
            if (parent == null || child == null)
            {
                return false;
            }

            return parent.FirstTokenIndex <= child.FirstTokenIndex &&
                   child.LastTokenIndex <= parent.LastTokenIndex;
        }

        /// <summary>
        /// Only BEGIN...END blocks and TRY...CATCH statements count as block statements here.
        /// </summary>
        public static bool IsBlockStatement(this TSqlFragment fragment)
        {
            return (fragment is BeginEndBlockStatement || fragment is TryCatchStatement);
        }

        /// <summary>
        /// Shrinks a span wrapped in one outer pair of parentheses to the tokens inside them. For
        /// "( SELECT 1 )" the span becomes SELECT..1. A span without both outer parentheses is left
        /// unchanged.
        /// </summary>
        public static void ShiftFragmentToInsideParentheses(this TSqlFragment selectStatement)
        {
            if (selectStatement.GetNonWhitespaceTokens().FirstNonComment().IsOfType(TSqlTokenType.LeftParenthesis) &&
                selectStatement.GetNonWhitespaceTokensReversed().FirstNonComment().IsOfType(TSqlTokenType.RightParenthesis))
            {
                // The start is taken after the first '(' in the span, and the end before the last
                // ')', because GetNonWhitespaceTokensBeforeToken searches the reversed span.
                var newStart = selectStatement.GetNonWhitespaceTokensAfterToken(TSqlTokenType.LeftParenthesis).FirstNonComment();
                var newEnd = selectStatement.GetNonWhitespaceTokensBeforeToken(TSqlTokenType.RightParenthesis).FirstNonComment();

                selectStatement.ShiftFragmentStartToToken(newStart);
                selectStatement.ShiftFragmentEndToToken(newEnd);
            }
        }

        /// <summary>
        /// Looks past a fragment's span from startLookingIndex and skips whitespace. It returns the
        /// first other token only when that token has tokenType. With whitespace at 10 and 11 and
        /// ';' at 12, searching from 10 for Semicolon gives index 12. Comments are not skipped, so
        /// a comment first gives null.
        /// </summary>
        public static TokenInfo FindTokenInfoInOutOfScopeFragment(this TSqlFragment fragment, TSqlTokenType tokenType,
                                                                  int startLookingIndex)
        {
            for (var i = startLookingIndex; i < fragment.ScriptTokenStream.Count; i++)
            {
                if (fragment.ScriptTokenStream[i].TokenType == TSqlTokenType.WhiteSpace)
                {
                    continue;
                }

                if (fragment.ScriptTokenStream[i].TokenType != tokenType)
                {
                    break;
                }

                return new TokenInfo(fragment.ScriptTokenStream[i], i);
            }

            return null;
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokens(this TSqlFragment fragment)
        {
            return GetNonWhitespaceTokensInRange(fragment.FirstTokenIndex, fragment.LastTokenIndex,
                                                 fragment.ScriptTokenStream);
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokens<TFragment>(this IList<TFragment> fragments)
            where TFragment : TSqlFragment
        {
            return GetNonWhitespaceTokensInRange(fragments.First().FirstTokenIndex, fragments.Last().LastTokenIndex,
                                                 fragments.First().ScriptTokenStream);
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensReversed(this TSqlFragment fragment)
        {
            return GetNonWhitespaceTokensInRangeReverse(fragment.FirstTokenIndex, fragment.LastTokenIndex,
                                                        fragment.ScriptTokenStream);
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensReversed<TFragment>(this IList<TFragment> fragments)
            where TFragment : TSqlFragment
        {
            return GetNonWhitespaceTokensInRangeReverse(fragments.First().FirstTokenIndex, fragments.Last().LastTokenIndex,
                                                        fragments.First().ScriptTokenStream);
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensBeforeFragment(this TSqlFragment fragment)
        {
            // The tokens come nearest first. When the fragment starts at index 0 the range is
            // 0..-1, so the sequence is empty.
            return GetNonWhitespaceTokensInRangeReverse(0, fragment.FirstTokenIndex - 1, fragment.ScriptTokenStream);
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensBeforeFragment<TFragment>(this IList<TFragment> fragments)
            where TFragment : TSqlFragment
        {
            return GetNonWhitespaceTokensInRangeReverse(0, fragments.First().FirstTokenIndex - 1,
                                                        fragments.First().ScriptTokenStream);
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensAfterFragment(this TSqlFragment fragment)
        {
            return GetNonWhitespaceTokensInRange(fragment.LastTokenIndex + 1, fragment.ScriptTokenStream.Count - 1,
                                                 fragment.ScriptTokenStream);
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensAfterFragment<TFragment>(this IList<TFragment> fragments)
            where TFragment : TSqlFragment
        {
            return GetNonWhitespaceTokensInRange(fragments.Last().LastTokenIndex + 1,
                                                 fragments.First().ScriptTokenStream.Count - 1,
                                                 fragments.First().ScriptTokenStream);
        }

        /// <summary>
        /// The tokens come back nearest first. With constrained set, the walk stops at the
        /// fragment's first token instead of the start of the script.
        /// </summary>
        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensBeforeToken(this TSqlFragment fragment,
                                                                                     TSqlParserToken token, bool constrained = false)
        {
            return GetNonWhitespaceTokensInRangeReverse(constrained ? fragment.FirstTokenIndex : 0,
                                                        fragment.ScriptTokenStream.BinaryIndexOf(token) - 1,
                                                        fragment.ScriptTokenStream);
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensBeforeToken(this TSqlFragment fragment,
                                                                                     TSqlTokenType tokenType, bool constrained = false)
        {
            // Because the span is read in reverse, the anchor is the last token of the type inside
            // the fragment.
            var token = fragment.GetNonWhitespaceTokensReversed()
                                .FirstTokenOfType(tokenType);

            return fragment.GetNonWhitespaceTokensBeforeToken(token, constrained);
        }

        /// <summary>
        /// With constrained set, the walk stops at the fragment's last token instead of the end of
        /// the stream.
        /// </summary>
        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensAfterToken(this TSqlFragment fragment,
                                                                                    TSqlParserToken token, bool constrained = false)
        {
            return GetNonWhitespaceTokensInRange(fragment.ScriptTokenStream.BinaryIndexOf(token) + 1,
                                                 constrained ? fragment.LastTokenIndex : fragment.ScriptTokenStream.Count - 1,
                                                 fragment.ScriptTokenStream);
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensAfterToken(this TSqlFragment fragment,
                                                                                    TSqlTokenType tokenType, bool constrained = false)
        {
            // The anchor is the first token of the type inside the fragment, which is the opposite
            // of the before-token overload.
            var token = fragment.GetNonWhitespaceTokens()
                                .FirstTokenOfType(tokenType);

            return fragment.GetNonWhitespaceTokensAfterToken(token, constrained);
        }

        public static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensAfterToken(this TSqlFragment fragment,
                                                                                    string identifierText, bool constrained = false)
        {
            var token = fragment.GetNonWhitespaceTokens()
                                .FirstIdentifierToken(identifierText);

            return fragment.GetNonWhitespaceTokensAfterToken(token, constrained);
        }

        /// <summary>
        /// Both bounds are included and the sequence is lazy, so the stream is read only while the
        /// caller enumerates. If startIndex is greater than endIndex, nothing is yielded.
        /// </summary>
        private static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensInRange(int startIndex, int endIndex,
                                                                                  IList<TSqlParserToken> tokens)
        {
            for (var index = startIndex; index <= endIndex; index++)
            {
                var token = tokens[index];

                if (token.TokenType != TSqlTokenType.WhiteSpace)
                {
                    yield return token;
                }
            }
        }

        private static IEnumerable<TSqlParserToken> GetNonWhitespaceTokensInRangeReverse(int startIndex, int endIndex,
                                                                                         IList<TSqlParserToken> tokens)
        {
            // Walks from endIndex down to startIndex, so the token closest to endIndex comes
            // first.
            for (var index = endIndex; index >= startIndex; index--)
            {
                var token = tokens[index];

                if (token.TokenType != TSqlTokenType.WhiteSpace)
                {
                    yield return token;
                }
            }
        }

        /// <summary>
        /// Pairs a token with its position in the stream, so a caller can continue scanning or set
        /// a fragment index without searching for it again.
        /// </summary>
        public class TokenInfo
        {
            public TSqlParserToken Token { get;}
            public int Index { get; }

            public TokenInfo(TSqlParserToken token, int index)
            {
                Token = token;
                Index = index;
            }
        }
    }
}
