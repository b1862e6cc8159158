/*
 * Extension that wraps a single script fragment in a one-element list.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers
{
    internal static class ListCreationHelpers
    {
        public static IList<TSqlFragment> ToList(this TSqlFragment fragment)
        {
            return new TSqlFragment[] { fragment };
        }
    }
}
