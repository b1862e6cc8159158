/*
 * Writes a token list back out as formatted script text. GetLaidOutTokens first has the alignment
 * provider process every token and then walks the list once. Tokens where a formatting comment tag
 * turned formatting off pass through UnformattedTokenPrinter, sometimes after TokenSwapper. Every
 * other non-whitespace token gets fresh whitespace from the whitespace provider, followed by a
 * copy of itself. Each emitted token goes through NewToken, which stamps the running line and
 * column and then advances them, so the column given to the whitespace provider reflects all text
 * emitted so far. Print drains this lazy sequence into the script writer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;

using Microsoft.SqlServer.TransactSql.ScriptDom;


namespace Format.Engine.Formatting.Printing
{
    class TokenPrinter
    {

        readonly IScriptWriter _scriptWriter;
        readonly IList<TSqlParserToken> _scriptTokens;
        readonly LayoutOptions _options;
        readonly IAlignmentProvider _alignmentProvider;
        readonly IWhitespaceProvider _whitespaceProvider;

        /// <summary>
        /// Running position of the next character to be written; both start at zero and only
        /// UpdateState moves them.
        /// </summary>
        int _column;
        int _line;

        public TokenPrinter(IScriptWriter scriptWriter, IList<TSqlParserToken> scriptTokens, LayoutOptions options, IAlignmentProvider alignmentProvider, IWhitespaceProvider whitespaceProvider)
        {
            _scriptWriter = scriptWriter;
            _scriptTokens = scriptTokens;
            _options = options;
            _alignmentProvider = alignmentProvider;
            _whitespaceProvider = whitespaceProvider;
        }

        public void Print(CancellationToken cancellationToken)
        {
            // The sequence is lazy, so alignment processing and cancellation checks happen only as
            // Print enumerates it.
            foreach (var token in GetLaidOutTokens(cancellationToken))
            {
                if (!string.IsNullOrEmpty(token.Text))
                {
                    _scriptWriter.Append(token.Text, token.Offset);
                }
            }
        }

        IEnumerable<TSqlParserToken> GetLaidOutTokens(CancellationToken cancellationToken)
        {
            TSqlParserToken previousToken = null;
            CalculatedAlignment lastAlignment = null;

            // Runs once over the whole list before any token is laid out, ahead of the per-token
            // alignment queries below.
            _alignmentProvider.Process(_scriptTokens);

            // Both helpers keep state from token to token (the on/off flag and last whitespace,
            // the swap map), so one instance of each serves the whole loop.
            var unformattedTokenPrinter = new UnformattedTokenPrinter(_alignmentProvider);
            var tokenSwapper = new TokenSwapper(_alignmentProvider);

            foreach (var token in _scriptTokens)
            {
                var actualToken = token;

                cancellationToken.ThrowIfCancellationRequested();

                // The swapper is consulted only while a formatting tag has switched formatting
                // off.
                if (!unformattedTokenPrinter.IsFormattingEnabled)
                {
                    actualToken = tokenSwapper.GetSwappedToken(actualToken);
                }

                var unformattedTokens = unformattedTokenPrinter.GetTokens(actualToken).ToArray();

                foreach (var unformattedToken in unformattedTokens)
                {
                    yield return NewToken(unformattedToken);
                }

                // A token the unformatted printer already emitted is not printed again. Input
                // whitespace is dropped here because fresh whitespace is computed before the next
                // real token.
                if (actualToken.TokenType != TSqlTokenType.WhiteSpace && !unformattedTokens.Any())
                {
                    var alignment = _alignmentProvider.FinalAlignmentForToken(actualToken);
                    var formattedWhitespace = _whitespaceProvider.WhitespaceToken(alignment, lastAlignment, previousToken, actualToken, _column);

                    if (!string.IsNullOrEmpty(formattedWhitespace))
                    {
                        // When the alignment collapses, a lone tab becomes a single space; any
                        // other whitespace, such as a newline plus indent, is kept as given.
                        if (alignment.ShouldCollapse && formattedWhitespace == "\t")
                        {
                            yield return NewToken(TSqlTokenType.WhiteSpace, " ");
                        }
                        else
                        {
                            yield return NewToken(TSqlTokenType.WhiteSpace, formattedWhitespace);
                        }
                    }

                    var newToken = NewToken(actualToken);

                    yield return newToken;

                    // Only formatted tokens update these, so pass-through tokens and generated
                    // whitespace never become the previous token for the whitespace provider.
                    previousToken = newToken;
                    lastAlignment = alignment;
                }
            }
        }

        public TSqlParserToken NewToken(TSqlParserToken token)
        {
            // The copy takes the current line and column before UpdateState moves them past the
            // token's text.
            var tsqlParserToken = new TSqlParserToken(token.TokenType, token.Offset, token.Text, _line, _column);
            UpdateState(token.Text);
            return tsqlParserToken;
        }
        
        public TSqlParserToken NewToken(TSqlTokenType tokenType, string text)
        {
            // Generated tokens carry offset -1 because they have no place in the source.
            return NewToken(new TSqlParserToken(tokenType, -1, text, _line, _column));
        }

        private void UpdateState(string text)
        {
            // With newlines, the line count rises and the column restarts at the width of the text
            // after the last newline, measured from column zero. Without a newline, the width is
            // measured from the current column and added to it.
            var numberOfNewLines = text.NumberOfNewLines();
            _line += numberOfNewLines;

            if (numberOfNewLines > 0)
            {
                _column = text.TrueTextLength(0, _options, text.IndexOfLastLine());
            } 
            else
            {
                _column += text.TrueTextLength(_column, _options);
            }

        }        
    }
}
