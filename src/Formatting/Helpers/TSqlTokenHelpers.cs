/*
 * Extension methods over ScriptDom parser tokens and fragments that the formatter uses to classify
 * tokens, find parentheses and build TokenRange values from fragments or token lists. Token tests
 * such as IsComment and IsOfType feed the searches, which mostly walk non-whitespace token
 * sequences. The parenthesis searches return null when either parenthesis is missing. The
 * between-token walks locate their start with BinaryIndexOf, then scan forward and yield lazily.
 * LineDifference and IsLengthOverCharacterCount measure how tokens sit on lines, the latter using
 * the caller's whitespace separation rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Helpers.Comparers;
using Format.Engine.Formatting.Printing;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers
{
    public static class TSqlTokenHelpers
    {
        #region Extensions

        /// <summary>
        /// Turns a token into a TokenAnchor, the token's text length is used. e.g. "Select" will have the length 6
        /// </summary>
        internal static TokenAnchor AsAlignmentPoint(this TSqlParserToken token)
        {
            return new TokenAnchor(token, token.Text.Length);
        }

        /// <summary>
        /// OfType also drops null elements, and ToList builds a new list, so later changes to the
        /// source sequence do not reach the result.
        /// </summary>
        public static IList<TSqlFragment> AsFragments<TFragment>(this IEnumerable<TFragment> fragments) where TFragment : TSqlFragment
        {
            return fragments.OfType<TSqlFragment>().ToList();
        }

        /// <summary>
        /// Will return the fragment surrounded by the first and last non whitespace token.
        /// </summary>
        internal static TokenRange AsTokenRange(this TSqlFragment fragment)
        {
            // Fragments without token information give TokenRange.Empty. Otherwise, when a
            // non-whitespace sequence is empty, FirstOrDefault hands a null end to TokenRange.
            if (!FragmentHelpers.HasTokenInformation(fragment))
                return TokenRange.Empty;

            return new TokenRange(
                FragmentHelpers.GetNonWhitespaceTokens(fragment).FirstOrDefault(),
                FragmentHelpers.GetNonWhitespaceTokensReversed(fragment).FirstOrDefault());
        }

        /// <summary>
        /// Returns a token range which starts with the first token and ends with the last one.
        /// </summary>
        internal static TokenRange AsTokenRange(this List<TSqlParserToken> tokens)
        {
            // A one-token list yields a range whose start and end are the same token; the list is
            // not sorted first, so its first and last elements are used as given.
            if (tokens == null)
                throw new ArgumentNullException(nameof(tokens));

            if (tokens.Count == 0)
                throw new ArgumentException("Value cannot be an empty collection.", nameof(tokens));

            return new TokenRange(tokens.First(), tokens.Last());
        }

        /// <summary>
        /// Will return the fragment surrounded by the first and last non whitespace token.
        /// </summary>
        internal static TokenRange AsTokenRange<TFragment>(this IEnumerable<TFragment> fragments) where TFragment : TSqlFragment
        {
            // An empty sequence gives TokenRange.Empty; otherwise the ends are the first and last
            // non-whitespace tokens across the whole fragment list.
            var fragmentList = fragments.AsFragments();

            if (!fragmentList.Any()) return TokenRange.Empty;

            return new TokenRange(
                fragmentList.GetNonWhitespaceTokens().FirstOrDefault(),
                fragmentList.GetNonWhitespaceTokensReversed().FirstOrDefault());
        }

        public static bool ShouldOutputToken(this TSqlParserToken token)
        {
            // Only end-of-file and whitespace tokens are dropped, so comments and every other
            // token count as output.
            return token.TokenType != TSqlTokenType.EndOfFile && token.TokenType != TSqlTokenType.WhiteSpace;
        }

        internal static TokenRange SurroundingParentheses(this TSqlFragment fragment)
        {
            // Takes the first "(" yielded before the fragment and the first ")" yielded after it.
            // Other tokens in between do not stop the search, and null is returned if either is
            // absent.
            var openingToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                .FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            var closingToken = fragment.GetNonWhitespaceTokensAfterFragment()
                .FirstTokenOfType(TSqlTokenType.RightParenthesis);

            if (openingToken == null || closingToken == null)
                return null;

            return new TokenRange(openingToken, closingToken);
        }

        /// <summary>
        /// The same search around a list, from its first to its last fragment.
        /// </summary>
        internal static TokenRange SurroundingParentheses<TFragment>(this IList<TFragment> fragments) where TFragment : TSqlFragment
        {
            // First() throws on an empty list. The combined range of the list becomes a fragment
            // over the first fragment's ScriptTokenStream, and the single-fragment search runs on
            // that.
            return fragments.AsTokenRange().AsFakeFragment(fragments.First().ScriptTokenStream).SurroundingParentheses();
        }

        internal static TokenRange FinalParentheses(this TSqlFragment fragment)
        {
            // Both searches run over the reversed tokens, so they pick the last "(" and the last
            // ")" in the fragment; for f(a) + g(b) the range is the parentheses of g(b).
            var openingToken = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            var closingToken = fragment.GetNonWhitespaceTokensReversed()
                .FirstTokenOfType(TSqlTokenType.RightParenthesis);

            if (openingToken == null || closingToken == null)
                return null;

            return new TokenRange(openingToken, closingToken);
        }

        internal static TokenRange FirstParenthesesAfterToken(this TSqlFragment fragment, TSqlParserToken clauseToken)
        {
            // The closing search starts after the opening "(" and takes the first ")" that follows
            // it, so for IN (1, 2) after the IN token it spans "(" to ")".
            var openingToken = fragment.GetNonWhitespaceTokensAfterToken(clauseToken)
                .FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            var closingToken = fragment.GetNonWhitespaceTokensAfterToken(openingToken)
                .FirstTokenOfType(TSqlTokenType.RightParenthesis);

            if (openingToken == null || closingToken == null)
                return null;

            return new TokenRange(openingToken, closingToken);
        }

        internal static TokenRange ContainingParentheses(this TSqlFragment fragment)
        {
            // Takes the first "(" and the last ")" inside the fragment, so for (a + (b)) the outer
            // pair is returned; null if either is missing.
            var openingToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            var closingToken = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.RightParenthesis);

            if (openingToken == null || closingToken == null)
                return null;

            return new TokenRange(openingToken, closingToken);
        }

        internal static TokenRange ContractRange(this TokenRange tokenRange, TSqlFragment donorFragment)
        {
            // Moves each end inward using the donor fragment's non-whitespace tokens. The start
            // becomes the first such token after tokenRange.Start, and the end the first one
            // yielded before tokenRange.End; null if either is missing.
            var startToken =
                donorFragment.GetNonWhitespaceTokensAfterToken(tokenRange.Start).FirstOrDefault();
            var endToken = donorFragment.GetNonWhitespaceTokensBeforeToken(tokenRange.End).FirstOrDefault();

            if (startToken == null || endToken == null) return null;

            return new TokenRange(startToken, endToken);
        }

        public static bool IsEmpty(this TSqlParserToken token)
        {
            // An offset of -1 is the marker this test treats as an empty token.
            return token.Offset == -1;
        }

        public static bool IsIdentifier(this TSqlParserToken token)
        {
            // AsciiStringOrQuotedIdentifier also counts, so a token the parser leaves ambiguous
            // between string and identifier passes as an identifier.
            return token.TokenType == TSqlTokenType.Identifier || token.TokenType == TSqlTokenType.QuotedIdentifier ||
                   token.TokenType == TSqlTokenType.AsciiStringOrQuotedIdentifier;
        }

        public static bool IsNumber(this TSqlParserToken token)
        {
            return token.TokenType == TSqlTokenType.Integer || token.TokenType == TSqlTokenType.Numeric;
        }

        public static bool IsComment(this TSqlParserToken token)
        {
            return token.TokenType == TSqlTokenType.SingleLineComment ||
                   token.TokenType == TSqlTokenType.MultilineComment;
        }

        /// <summary>
        /// Same test as IsComment, but it returns the token or null and accepts a null token, so it
        /// can sit in a null-propagating chain.
        /// </summary>
        public static TSqlParserToken IfComment(this TSqlParserToken token)
        {
            if (token == null)
                return null;

            return token.TokenType == TSqlTokenType.SingleLineComment ||
                   token.TokenType == TSqlTokenType.MultilineComment ? token : null;
        }

        public static bool CanContainNewLines(this TSqlParserToken token)
        {
            // Lists the token types whose text may include line breaks; LineDifference subtracts
            // those breaks from its count.
            return token.IsOfType(TSqlTokenType.MultilineComment) ||
                   token.IsOfType(TSqlTokenType.AsciiStringOrQuotedIdentifier) ||
                   token.IsOfType(TSqlTokenType.Identifier) ||
                   token.IsOfType(TSqlTokenType.AsciiStringLiteral) ||
                   token.IsOfType(TSqlTokenType.UnicodeStringLiteral);
        }

        public static bool IsCommentTag(this TSqlParserToken token)
        {
            // True only for a single-line comment matching the formatting off or on pattern.
            return CommentTags.FormattingCommentTagFactory.TryGetFormattingCommentTag(token) != null;
        }

        public static bool IsOfType(this TSqlParserToken token, TSqlTokenType tokenType)
        {
            return token.TokenType.Equals(tokenType);
        }

        public static bool IsOfType(this TSqlParserToken token, params TSqlTokenType[] tokenTypes)
        {
            // Matches if the token's type is any of the given types; an empty array never matches.
            return tokenTypes.Contains(token.TokenType);
        }

        /// <param name="identifiers"> The list of identifiers to match against. Case insensitive, square brackets are stripped. </param>>
        public static bool IsOfType(this TSqlParserToken token, params string[] identifiers)
        {
            // Brackets are stripped before comparing, so [Order] matches "order"; quoted and
            // ambiguous identifiers are accepted as well through IsIdentifier.
            var tokenValue = token.Text.StripSquareBrackets();

            return token.IsIdentifier() &&
                   identifiers.Contains(tokenValue, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether the <paramref name="token"/> is a closing token, which closes the current
        /// expression / statement / parenthesis
        /// </summary>
        public static bool IsClosingToken(this TSqlParserToken token)
        {
            return
                token.IsOfType(TSqlTokenType.RightParenthesis) ||
                token.IsOfType(TSqlTokenType.Semicolon) ||
                token.IsOfType(TSqlTokenType.Comma);
        }

        public static bool IsUnit(this TSqlParserToken token)
        {
            // "%" counts as a unit, as do the identifiers KB, MB, GB and TB in any case, so in
            // SIZE = 10 MB the MB token passes; any other identifier does not.
            if (token.IsOfType(TSqlTokenType.PercentSign))
                return true;

            if (!token.IsOfType(TSqlTokenType.Identifier))
                return false;

            switch (token.Text.ToUpper())
            {
                case "KB":
                case "MB":
                case "GB":
                case "TB":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the token only when its type is listed; a null token or an unlisted type gives
        /// null, so checks can be chained.
        /// </summary>
        public static TSqlParserToken IfOfType(this TSqlParserToken token, params TSqlTokenType[] tokenType)
        {
            if (token == null)
                return null;

            if (!tokenType.Contains(token.TokenType))
                return null;

            return token;
        }

        public static TSqlParserToken IfOfType(this TSqlParserToken token, params string[] identifiers)
        {
            if (token == null)
                return null;

            // Unlike IsOfType with names, only plain Identifier tokens pass here, so a quoted or
            // ambiguous identifier returns null even if its text matches.
            if (token.TokenType != TSqlTokenType.Identifier)
                return null;

            var tokenValue = token.Text.StripSquareBrackets();

            if (!identifiers.Contains(tokenValue, StringComparer.OrdinalIgnoreCase)) return null;

            return token;
        }

        public static TSqlParserToken IfWithinFragment(this TSqlParserToken token, TSqlFragment fragment)
        {
            if (token == null)
                return null;

            if (fragment == null)
                return null;

            // Inclusive offset test against the fragment's first and last token in its script
            // stream, so a token at the last token's offset counts as inside; a null token or
            // fragment gives null.
            return fragment.ScriptTokenStream[fragment.FirstTokenIndex].Offset <= token.Offset &&
                   token.Offset <= fragment.ScriptTokenStream[fragment.LastTokenIndex].Offset
                ? token
                : null;
        }

        /// <summary>
        ///     Returns all the NON-WHITESPACE tokens between the <paramref name="start" /> and <paramref name="end" />
        ///     tokens. <paramref name="start" /> and <paramref name="end" /> are NOT included.
        /// </summary>
        public static IEnumerable<TSqlParserToken> NonWhitespaceTokensBetween(this IList<TSqlParserToken> tokens, TSqlParserToken start, TSqlParserToken end, bool includeStart =
            false, bool includeEnd = false)
        {
            // The start token is found with BinaryIndexOf, and when it is not in the list nothing
            // is yielded. As an iterator, this method does no work until it is enumerated.
            var startingIndex = tokens.BinaryIndexOf(start);
            if (startingIndex == -1) yield break;

            var token = tokens[startingIndex];

            // includeStart yields the start token without the whitespace filter that applies to
            // the other tokens.
            if (includeStart) yield return token;

            // When start and end are the same token the walk stops here; end is yielded only if
            // includeEnd is set and it is neither whitespace nor end-of-file.
            if (token == end)
            {
                if (token.ShouldOutputToken() && includeEnd) yield return token;
                yield break;
            }

            // If end is never met, the scan runs to the end of the list and yields every remaining
            // outputtable token.
            for (var i = startingIndex + 1; i < tokens.Count; i++)
            {
                token = tokens[i];

                if (token == end)
                {
                    if (token.ShouldOutputToken() && includeEnd) yield return token;
                    yield break;
                }

                if (token.ShouldOutputToken())
                    yield return token;
            }
        }

        /// <summary>
        ///     Returns all the tokens starting from and including <paramref name="start" /> to
        ///     and including <paramref name="end" />.
        ///     If <paramref name="includeStart" /> is false, the startToken still isn't returned
        ///     If <paramref name="includeEnd" /> is false, the endToken still isn't returned
        /// </summary>
        public static IEnumerable<TSqlParserToken> AllTokensBetween(this IList<TSqlParserToken> tokens, TSqlParserToken start, TSqlParserToken end, bool
            includeStart = false, bool includeEnd = false)
        {
            // Same walk as NonWhitespaceTokensBetween without the ShouldOutputToken filter, so
            // whitespace and end-of-file tokens are yielded too.
            var startingIndex = tokens.BinaryIndexOf(start);

            if (startingIndex == -1) yield break;

            var token = tokens[startingIndex];

            if (includeStart) yield return token;

            if (token == end)
            {
                if (includeEnd) yield return token;

                yield break;
            }

            for (var i = startingIndex + 1; i < tokens.Count; i++)
            {
                token = tokens[i];

                if (token == end)
                {
                    if (includeEnd) yield return token;

                    yield break;
                }

                yield return token;
            }
        }

        public static int LineDifference(this TSqlParserToken firstToken, TSqlParserToken secondToken)
        {
            if (secondToken.CanContainNewLines())
            {
                var numberOfNewLines = StringHelpers.NumberOfNewLines(secondToken.Text);
                return firstToken.Line - secondToken.Line - numberOfNewLines;
            }

            return firstToken.Line - secondToken.Line;
        }

        internal static bool IsLengthOverCharacterCount(this IEnumerable<TSqlParserToken> tokens,
            TokenWhitespaceSeparationRules tokenWhitespaceSeparationRules, int characterCount)
        {
            // The running total adds each token's text length, plus one when the separation rules
            // want a space before it. The first token is checked against a null previous token.
            var totalCharacterCount = 0;
            TSqlParserToken previousToken = null;

            foreach (var token in tokens)
            {
                totalCharacterCount += token.Text.Length;

                if (tokenWhitespaceSeparationRules.ShouldHaveSpaceBetween(previousToken, token))
                {
                    totalCharacterCount++;
                }

                // Returns true as soon as the total exceeds the limit or any pair needs a new
                // line. For SELECT a with one space between them and a limit of 7, the total goes
                // 6 then 8, so the result is true. A total equal to the limit is not over, and an
                // empty sequence gives false.
                if (totalCharacterCount > characterCount ||
                    tokenWhitespaceSeparationRules.ShouldHaveNewLineBetween(previousToken, token))
                {
                    return true;
                }

                previousToken = token;
            }

            return false;
        }

        /// <summary>
        /// LINQ extension method wrapper around FirstOrDefault for finding a token when you don't know at compile-time which kind of
        /// list is being passed.
        /// </summary>
        public static TSqlParserToken FirstTokenOfType(this IEnumerable<TSqlParserToken> tokens,
            params TSqlTokenType[] tokenTypes)
        {
            return tokens.FirstOrDefault(token => tokenTypes.Contains(token.TokenType));
        }

        public static TSqlParserToken FirstIdentifierToken(this IEnumerable<TSqlParserToken> tokens)
        {
            // Null when no token is an identifier of any of the three identifier types.
            return tokens.FirstOrDefault(token => token.IsIdentifier());
        }

        public static TSqlParserToken FirstIdentifierToken(this IEnumerable<TSqlParserToken> tokens, params string[] identifiers)
        {
            return tokens.FirstOrDefault(token =>
            {
                // Brackets are stripped before the identifier test, so [Sales] matches "sales";
                // null when no identifier matches.
                var tokenValue = token.Text.StripSquareBrackets();

                return token.IsIdentifier() && identifiers.Contains(tokenValue, StringComparer.OrdinalIgnoreCase);
            });
        }

        public static TSqlParserToken FirstNonComment(this IEnumerable<TSqlParserToken> tokens)
        {
            // Only comments are skipped, so a whitespace token ahead of the first code token is
            // what gets returned.
            return tokens.FirstOrDefault(token => !IsComment(token));
        }

        public static IEnumerable<TSqlParserToken> AllOfType(this IEnumerable<TSqlParserToken> tokens, params TSqlTokenType[] tokenTypes)
        {
            // Filtering is deferred until the result is enumerated.
            return tokens.Where(token => tokenTypes.Contains(token.TokenType));
        }

        public static string GetText(this IEnumerable<TSqlParserToken> tokens)
        {
            // Concatenates token texts in order with no separator; an empty sequence gives an
            // empty string, and any whitespace tokens present are kept.
            var text = string.Empty;

            tokens.ToList()
                .ForEach(t => text += t.Text);

            return text;
        }

        #endregion
    }
}
