// Working replacement for the maker's lexer: finds SQLCMD command lines and $(Name) references and
// hands back the script with each replaced by text of the same length that the T-SQL parser
// accepts in its place, so every offset stays the same.
using System.Collections.Generic;
using System.IO;
using System.Text;
using RedGate.SqlPrompt.Metadata.Engine;

namespace RedGate.SqlPrompt.Metadata.Engine
{
    /// <summary>
    /// A single pass in the SqlCmdPreprocessor constructor records SQLCMD command lines and $(...)
    /// references. A command line is a colon as the first non-blank character of a line, taken up
    /// to its line break, with no trailing carriage return. The pass steps over line comments,
    /// nested block comments, strings and quoted identifiers, so a colon or $( inside them is not
    /// recorded. RemoveCmdTokensFromTextReader then overwrites each recorded span in place by its
    /// offset, so the reader must yield the same text the constructor scanned.
    /// </summary>
    public interface IToken
    {
        int Start { get; }

        string Text { get; }
    }
}

namespace RedGate.SqlPrompt.Lexer
{
    public sealed class SqlCmdToken : IToken
    {
        public SqlCmdToken(int start, string text)
        {
            Start = start;
            Text = text;
        }

        public int Start { get; }

        public string Text { get; }
    }

    public sealed class SqlCmdPreprocessor
    {
        public SqlCmdPreprocessor(string script)
        {
            SqlCmdTokens = new List<IToken>();
            var lineStart = true;
            for (var i = 0; i < script.Length; i++)
            {
                var c = script[i];
                var next = i + 1 < script.Length ? script[i + 1] : '\0';
                if (c == '\n')
                {
                    lineStart = true;
                    continue;
                }

                if (char.IsWhiteSpace(c))
                {
                    continue;
                }

                if (lineStart && c == ':')
                {
                    var end = script.IndexOf('\n', i);
                    end = end < 0 ? script.Length : end;
                    end = end > i && script[end - 1] == '\r' ? end - 1 : end;
                    SqlCmdTokens.Add(new SqlCmdToken(i, script.Substring(i, end - i)));
                    i = end - 1;
                    continue;
                }

                lineStart = false;
                if (c == '$' && next == '(')
                {
                    var end = script.IndexOf(')', i);
                    if (end > 0)
                    {
                        SqlCmdTokens.Add(new SqlCmdToken(i, script.Substring(i, end + 1 - i)));
                        i = end;
                    }
                }
                else if (c == '-' && next == '-')
                {
                    i = SkipTo(script, i + 2, "\n") - 1;
                }
                else if (c == '/' && next == '*')
                {
                    // Block comments nest in T-SQL.
                    var depth = 1;
                    for (i += 2; i < script.Length && depth > 0; i++)
                    {
                        if (script[i] == '/' && i + 1 < script.Length && script[i + 1] == '*') { depth++; i++; }
                        else if (script[i] == '*' && i + 1 < script.Length && script[i + 1] == '/') { depth--; i++; }
                    }
                    i--;
                }
                else if (c == '\'' || c == '"' || c == '[')
                {
                    // Strings and quoted identifiers; a doubled closing quote stays inside.
                    var close = c == '[' ? "]" : c.ToString();
                    i = SkipTo(script, i + 1, close);
                    while (i + 1 < script.Length && script[i + 1] == close[0])
                    {
                        i = SkipTo(script, i + 2, close);
                    }
                }
            }
        }

        public List<IToken> SqlCmdTokens { get; }

        public TextReader RemoveCmdTokensFromTextReader(TextReader reader)
        {
            var script = new StringBuilder(reader.ReadToEnd());
            foreach (var token in SqlCmdTokens)
            {
                // A command line becomes a line comment, a reference an identifier.
                var replacement = token.Text.StartsWith(":")
                    ? "--" + new string(' ', token.Text.Length)
                    : new string('_', token.Text.Length);
                script.Remove(token.Start, token.Text.Length).Insert(token.Start, replacement.Substring(0, token.Text.Length));
            }

            return new StringReader(script.ToString());
        }

        private static int SkipTo(string script, int from, string end)
        {
            var found = script.IndexOf(end, from, System.StringComparison.Ordinal);
            return found < 0 ? script.Length : found;
        }
    }
}
