/*
 * Tracks formatting comment tags in the token stream and decides which tokens bypass normal
 * layout. For an ordinary token it only remembers the latest whitespace and, while formatting is
 * off, hands the token back unchanged. For a tag token it may yield rebuilt whitespace and the tag
 * itself, then sets IsFormattingEnabled from the tag, so the switch applies to the tokens after
 * the tag. Whenever nothing is yielded, the caller lays the token out normally.
 */
using System.Collections.Generic;
using System.Text;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.CommentTags;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Printing
{
    internal class UnformattedTokenPrinter
    {
        public bool IsFormattingEnabled { get; private set; } = true;

        private readonly IAlignmentProvider _alignmentProvider;

        /// <summary>
        /// Set by every whitespace token and never cleared, so it is null only until the first
        /// whitespace appears.
        /// </summary>
        private TSqlParserToken _prevWhitespaceToken;

        public UnformattedTokenPrinter(IAlignmentProvider alignmentProvider)
        {
            _alignmentProvider = alignmentProvider;
        }

        public IEnumerable<TSqlParserToken> GetTokens(TSqlParserToken token)
        {
            var tag = FormattingCommentTagFactory.TryGetFormattingCommentTag(token);

            if (tag == null)
            {
                if (token.TokenType == TSqlTokenType.WhiteSpace)
                {
                    _prevWhitespaceToken = token;
                }

                if (!IsFormattingEnabled)
                {
                    yield return token;
                }

                yield break;
            }

            var alignment = _alignmentProvider.FinalAlignmentForToken(token);

            // If no whitespace has been seen yet, nothing is yielded, and the caller formats the
            // tag token like any other token.
            if (_prevWhitespaceToken != null)
            {
                // Whitespace is rebuilt only while formatting is on; while it is off, the original
                // whitespace has already been passed through unchanged.
                if (IsFormattingEnabled)
                {
                    yield return GetTrueWhitespace(alignment, token);
                }

                yield return token;
            }

            IsFormattingEnabled = tag.ContinueFormatting;
        }

        private TSqlParserToken GetTrueWhitespace(CalculatedAlignment alignment, TSqlParserToken nextToken)
        {
            var builder = new StringBuilder();

            // Example: LinesBefore 2 with previous whitespace "\n  " (one newline) adds one line
            // break in front of it; a count of zero or less adds none.
            var lines = alignment.LinesBefore - _prevWhitespaceToken.Text.NumberOfNewLines();

            for (var i = 0; i < lines; i++)
            {
                builder.AppendLine();
            }

            builder.Append(_prevWhitespaceToken.Text);

            var text = builder.ToString();

            // The offset is set so that the whitespace ends exactly where the tag token begins.
            return new TSqlParserToken(TSqlTokenType.WhiteSpace, nextToken.Offset - text.Length, text, 1, 1);
        }
    }
}
