/*
 * Extension helpers that find and swap parser tokens in a token list and keep their offsets and
 * line numbers consistent.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers
{
    internal static class ListHelpers
    {
        public static TSqlParserToken ItemAfter(this IList<TSqlParserToken> list, TSqlParserToken item)
        {
            var itemIndex = list.BinaryIndexOf(item);

            // A null result covers both an item the lookup did not find (-1) and an item that is
            // already last in the list.
            if (itemIndex == -1 || itemIndex == (list.Count - 1))
                return null;

            return list[itemIndex + 1];
        }

        public static void Swap(this IList<TSqlParserToken> list, TSqlParserToken firstToken, TSqlParserToken secondToken)
        {
            var firstTokenIndex = list.BinaryIndexOf(firstToken);
            var secondTokenIndex = list.BinaryIndexOf(secondToken);

            // Both indexes are looked up before either slot is written, so the second lookup still
            // sees the original order.
            list[secondTokenIndex] = firstToken;
            list[firstTokenIndex] = secondToken;

            SwapTokenProperties(firstToken, secondToken);
        }

        public static void SwapTokenProperties(this TSqlParserToken firstToken, TSqlParserToken secondToken)
        {
            var firstTokenOffset = firstToken.Offset;
            // The first token ends where the second one ended. For example, "a" at 0 and "bcd" at
            // 2 give "a" offset 2 + (3 - 1) = 4.
            firstToken.Offset = secondToken.Offset + (secondToken.Text.Length - firstToken.Text.Length);
            secondToken.Offset = firstTokenOffset;

            var line = firstToken.Line;
            // Newlines in the second token shift the line number that the second token takes over.
            if (secondToken.HasNewLines())
            {
                line = line - secondToken.Text.NumberOfNewLines();
            }
            firstToken.Line = secondToken.Line;
            secondToken.Line = line;
        }
    }
}
