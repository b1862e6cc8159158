/*
 * Turns a ScriptDom ParseError into a start offset, an end offset and a message for callers. The
 * range is one character wide, except when the token list is given and the error number is 46010.
 * In that case the token at the error offset is looked up by binary search, and the range covers
 * that token's text.
 */
using System.Collections.Generic;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting
{
    public class FormatError
    {
        private const TSqlTokenType kBadTokenType = (TSqlTokenType)(-2);

        public int StartOffset { get; }
        public int EndOffset { get; }
        public string ErrorMessage { get; }

        internal FormatError(ParseError parseError)
        {
            StartOffset = parseError.Offset;
            EndOffset = StartOffset + 1;
            ErrorMessage = parseError.Message;
        }
        internal FormatError(ParseError parseError, IList<TSqlParserToken> tokens)
        {
            StartOffset = parseError.Offset;
            EndOffset = StartOffset + 1;
            ErrorMessage = parseError.Message;

            if (parseError.Number == 46010)
            {
                var errorToken = new TSqlParserToken(kBadTokenType, StartOffset, string.Empty, -1, -1);
                var index = BinarySearcher.BinaryIndexOf(tokens, errorToken);
                var badToken = tokens[index];

                // For example, an error at offset 10 whose token text has five characters gives
                // the range 10 to 15.
                EndOffset = StartOffset + badToken.Text.Length;
            }
        }

        public override string ToString()
        {
            return $"Error at range ({StartOffset}:{EndOffset}): {ErrorMessage}";
        }
    }
}
