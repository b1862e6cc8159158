/*
 * Immutable pairing of a parser token with a length, both fixed at construction.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleCollection
{
    public class TokenAnchor
    {
        public TSqlParserToken Token { get; private set; }
        public int Length { get; private set; }

        public TokenAnchor(TSqlParserToken token, int length)
        {
            Token = token;
            Length = length;
        }
    }    
}
