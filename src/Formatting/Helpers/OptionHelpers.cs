/*
 * Picks the token to break at: the before token when the option is set and that token exists,
 * otherwise the after token.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers
{
    internal static class OptionHelpers
    {
        public static TSqlParserToken PreferBreakToken(this bool preferBreakOption, TSqlParserToken beforeToken, TSqlParserToken afterToken)
        {
            if (preferBreakOption && beforeToken != null)
            {
                return beforeToken;
            }
            return afterToken;
        }
    }
}
