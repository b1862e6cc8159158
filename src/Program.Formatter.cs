/*
 * Formats a SQL script with a given style while preserving SQLCMD tokens. SqlCmdPreprocessor
 * records the tokens and strips them from the text before SqlFormatter runs.
 * ScriptWriterWithSqlCmdPostProcessor then writes the original token text back wherever the
 * formatter emits text at one of the recorded offsets. The public overload turns the formatter's
 * errors into a FormatResult.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Format.Engine.Formatting;
using Format.Engine.Formatting.Options;
using RedGate.SqlPrompt.Lexer;

namespace Format.Engine
{
    internal sealed class Formatter
    {
        public FormatResult FormatScript(string script, LayoutOptions style)
        {
            IList<FormatError> formatErrors;
            // The token source is never cancelled, so formatting always runs to completion.
            var formattedScript = FormatScript(script, style, out formatErrors, new CancellationTokenSource().Token);

            // Any error discards the formatted text, and the result carries only the error
            // messages.
            if (!formatErrors.Any())
            {
                return new FormatResult(formattedScript);
            }

            return new FormatResult(formatErrors.Select(e => e.ErrorMessage));
        }

        private string FormatScript(string script, LayoutOptions activeStyle, out IList<FormatError> formatErrors,
            CancellationToken cancellationToken)
        {
            var formatter = new SqlFormatter(activeStyle);
            var sqlCmdPreprocessor = new SqlCmdPreprocessor(script);
            var scriptWriter = new ScriptWriterWithSqlCmdPostProcessor(sqlCmdPreprocessor.SqlCmdTokens);
            var scriptWithoutSqlCmdTokens = sqlCmdPreprocessor.RemoveCmdTokensFromTextReader(new StringReader(script))
                .ReadToEnd();
            // formatErrors is assigned by Format as an out parameter and handed back through this
            // method's own out parameter.
            formatter.Format(scriptWithoutSqlCmdTokens, scriptWriter, cancellationToken, out formatErrors);
            return scriptWriter.GetScript();
        }
    }
}
