/*
 * A tree node that pairs a token range with its alignment set. Its children are kept in a
 * SortedList keyed by range and ordered by TokenRange.CompareTo.
 */
using System.Collections.Generic;
using Format.Engine.Formatting.Helpers.Comparers;

namespace Format.Engine.Formatting.Alignment.Trie
{
    internal class Node : IRangeWithAlignments
    {
        /// <summary>
        /// SortedList.Add throws when a key compares equal to one already present.
        /// </summary>
        public SortedList<TokenRange, Node> Children { get; }

        public Node(TokenRange tokenRange, AlignmentSet alignments)
        {
            TokenRange = tokenRange;
            Alignments = alignments;
            Children = new SortedList<TokenRange, Node>();
        }

        public TokenRange TokenRange { get; }

        public AlignmentSet Alignments { get;  }

        public override string ToString()
        {
            return $"TokenRange [{TokenRange}] with AlignmentSet [{Alignments}]";
        }
    }
}
