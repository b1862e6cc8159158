/*
 * Formats a T-SQL script. It first tokenizes and then parses with the SQL Server 150 parser, and
 * on any error it returns the errors and writes nothing. On success, a fix-up visitor adjusts the
 * tree, and TopLevelVisitor fills one shared AlignmentSets with layout rules. Long simple wraps
 * are then expanded into chops, and TokenPrinter writes the token stream to the caller's writer.
 * Alignment rules are collected only after the fix-ups, and wrap expansion and printing read the
 * sets the visitor filled. Cancellation is checked between stages.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Format.Engine.FragmentFixUp.Visitors;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.Printing;
using Format.Engine.Formatting.RuleProviders.Visitors;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting
{
    public class SqlFormatter
    {
        private readonly LayoutOptions _options;

        public SqlFormatter(LayoutOptions options)
        {
            _options = options;
        }

        public void Format(string script, IScriptWriter scriptWriter, CancellationToken cancellationToken, out IList<FormatError> parseErrors)
        {
            if (!TryParseScript(script, out TSqlFragment parsedScript, out parseErrors, cancellationToken))
                return;
            cancellationToken.ThrowIfCancellationRequested();

            var alignmentSets = new AlignmentSets();
            parsedScript.Accept(new FragmentFixUpVisitor(cancellationToken));
            parsedScript.Accept(new TopLevelVisitor(alignmentSets, cancellationToken, _options));

            SimpleWrapExpander.ExpandSimpleWrapIntoChopIfLong(alignmentSets, parsedScript.ScriptTokenStream);
            var alignmentProvider = new AlignmentProvider(_options, alignmentSets, parsedScript.ScriptTokenStream);
            var tokenPrinter = new TokenPrinter(scriptWriter, parsedScript.ScriptTokenStream, _options, alignmentProvider, new WhitespaceProvider(_options));

            tokenPrinter.Print(cancellationToken);
        }

        private static bool TryParseScript(string script, out TSqlFragment parsedScript, out IList<FormatError> parseErrors, CancellationToken cancellationToken)
        {
            var parser = new TSql150Parser(initialQuotedIdentifiers: true);
            IList<ParseError> errors;

            var tokens = parser.GetTokenStream(new StringReader(script), out errors);
            // Lexer errors keep one-character ranges, because no widening is tried at this stage.
            if (errors.Count > 0)
            {
                parseErrors = errors
                    .Select(error => new FormatError(error))
                    .ToList();
                parsedScript = null;
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();
            parsedScript = parser.Parse(tokens, out errors);
            if (errors.Count > 0)
            {
                // Passing the tokens lets a parse error numbered 46010 widen its range to the text
                // of the token at its offset.
                parseErrors = errors
                    .Select(error => new FormatError(error, tokens))
                    .ToList();
                parsedScript = null;
                return false;
            }

            // Success yields an empty list rather than null.
            parseErrors = new List<FormatError>();
            return true;
        }
    }
}
