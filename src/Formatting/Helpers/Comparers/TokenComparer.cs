/*
 * Orders parser tokens by character offset. If either token is null they compare as equal, which
 * VerticallyLinkedItemsComparer reaches when a group has no multi-token rule.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers.Comparers
{
    internal class TokenComparer : IComparer<TSqlParserToken>
    {
        public static TokenComparer Instance { get; } = new TokenComparer();

        public int Compare(TSqlParserToken x, TSqlParserToken y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            return x.Offset.CompareTo(y.Offset);
        }
    }
}
