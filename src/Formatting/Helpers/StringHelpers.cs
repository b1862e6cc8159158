using System.Linq;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers
{
    internal static class StringHelpers
    {
        public static int NumberOfNewLines(this string text)
        {
            // A null string counts as zero newlines. Only '\n' is counted, so a "\r\n" pair counts
            // once.
            return text?.Count(x => x == '\n') ?? 0;
        }

        public static bool HasNewLines(this TSqlParserToken token)
        {
            if (token.Text == null) return false;
            // Only token types that can contain newlines are checked.
            if (!token.CanContainNewLines()) return false;

            return token.Text.Contains("\n");
        }

        public static string StripSquareBrackets(this string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            if (text[0] != '[') return text;

            // This assumes a closing bracket comes last and drops the last character without
            // checking it. Example: "[Name]" gives "Name".
            return text.Substring(1, text.Length - 2);
        }

        /// <summary>
        /// Determines the number of columns that should be reserved for given text, taking
        /// the value of the TabBehaviour layout setting into account.
        /// </summary>
        /// <param name="text">The string to find the length of.</param>
        /// <param name="column">The index of the column that the text will begin at (including parenthesis offset)</param>
        public static int TrueTextLength(this string text, int column, LayoutOptions layoutOptions, int fromIndex = 0)
        {
            // The result counts from fromIndex, but tab stops are worked out as if the text before
            // it took no columns.
            if (string.IsNullOrEmpty(text)) return 0;

            int accumulator = 0;
            int numberOfSpacesInTab = layoutOptions.NumberOfSpacesInTab;
            for (int i = fromIndex; i < text.Length; i++)
            {
                if (text[i] == '\t')
                {
                    // A tab advances to the next tab stop based on the absolute column, so it is 1
                    // to N wide. Example: with 4 spaces per tab at column 6, a tab takes 2
                    // columns.
                    int tabWidth = numberOfSpacesInTab - ((column + accumulator) % numberOfSpacesInTab);
                    accumulator += tabWidth;
                }
                else
                {
                    accumulator++;
                }
            }
            return accumulator;
        }

        public static int IndexOfLastLine(this string text)
        {
            // Returns the index of the first character after the last newline, or -1 when the text
            // has no newline.
            var indexOfLastNewLine = text.LastIndexOf('\n');
            if (indexOfLastNewLine >= 0)
            {
                return indexOfLastNewLine + 1;
            }
            return -1;
        }

        public static int ColumnOfEndOfToken(this TSqlParserToken token)
        {
            if (token.HasNewLines())
            {
                // The width is measured from the last newline when the token spans lines.
                return token.Text.Length - token.Text.LastIndexOf('\n') - 1;
            }
            return token.Text.Length;
        }
    }
}
