/*
 * Declares a token-list processing step plus per-token queries for final alignment and for a swap
 * partner returned through an out parameter.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Alignment
{
    internal interface IAlignmentProvider
    {
        void Process(IList<TSqlParserToken> tokens);

        CalculatedAlignment FinalAlignmentForToken(TSqlParserToken token);

        bool HasTokenBeenSwapped(TSqlParserToken token, out TSqlParserToken tokenToBeSwappedWith);
    }
}
