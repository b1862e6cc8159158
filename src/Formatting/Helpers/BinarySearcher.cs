/*
 * Binary search extensions that return the index of a matching element in a list already sorted in
 * the comparer's order, or -1 when nothing matches. The token overload passes
 * TokenComparer.Instance to the generic search. The Node overload takes a comparer that carries
 * the sought key itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers.Comparers;
using Format.Engine.Formatting.Alignment.Trie;

namespace Format.Engine.Formatting.Helpers
{
    static class BinarySearcher
    {
        /// <summary>
        /// Token lookups reuse the generic search with one fixed order, so the stream must already
        /// be sorted by that comparer.
        /// </summary>
        public static int BinaryIndexOf(this IList<TSqlParserToken> scriptTokenStream, TSqlParserToken token)
        {
            return scriptTokenStream.BinaryIndexOf(token, TokenComparer.Instance);
        }

        /// <summary>
        /// Given a sorted set this method will return the index of the item, if found.
        /// If no exact match was found it will return -1.
        /// </summary>
        public static int BinaryIndexOf<TItem>(this IList<TItem> list, TItem item, IComparer<TItem> comparer)
        {
            int minIndex = 0;
            int maxIndex = list.Count - 1;
            while (minIndex <= maxIndex)
            {
                // Taking the midpoint as an offset from minIndex keeps minIndex + maxIndex from
                // overflowing int; bounds 0 and 4 give 2.
                int midIndex = minIndex + (maxIndex - minIndex) / 2;
                var comparison = comparer.Compare(item, list[midIndex]);

                if (comparison == 0)
                {
                    return midIndex;
                }
                else if (comparison < 0)
                {
                    maxIndex = midIndex - 1;
                }
                else
                {
                    minIndex = midIndex + 1;
                }
            }
            // An empty list sets maxIndex to -1, so the loop never runs and -1 comes back at once.
            return -1;
        }

        public static int BinaryIndexOf(this IList<Node> list, INodeComparer comparer)
        {
            int minIndex = 0;
            int maxIndex = list.Count - 1;
            while (minIndex <= maxIndex)
            {
                int midIndex = minIndex + (maxIndex - minIndex) / 2;
                Node node = list[midIndex];
                // A negative result means the comparer's key sorts before this node, so the search
                // moves left.
                var comparison = comparer.CompareTo(node);

                if (comparison == 0)
                {
                    return midIndex;
                }
                else if (comparison < 0)
                {
                    maxIndex = midIndex - 1;
                }
                else
                {
                    minIndex = midIndex + 1;
                }
            }
            return -1;
        }
    }
}
