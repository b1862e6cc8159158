/*
 * Produces the whitespace string to write from the current and previous calculated alignments, the
 * previous and current parser tokens, and a column.
 */
using System.ComponentModel.Design;
using Format.Engine.Formatting.Alignment;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Printing
{
    internal interface IWhitespaceProvider
    {
        string WhitespaceToken(CalculatedAlignment alignment, CalculatedAlignment lastAlignment, TSqlParserToken previousToken, TSqlParserToken currentToken, int column);
    }
}
