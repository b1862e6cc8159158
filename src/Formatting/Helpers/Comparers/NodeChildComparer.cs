/*
 * Tests a trie node against a fixed offset window. The result is 0 when the node's token range
 * lies within start..end and 1 when the node starts before start. Otherwise it is -1 when the node
 * ends after end, so for window 10..50 a node at 12..60 gives -1.
 */
using Format.Engine.Formatting.Alignment.Trie;

namespace Format.Engine.Formatting.Helpers.Comparers
{
    internal class NodeChildComparer : INodeComparer
    {
        private readonly int _end;
        private readonly int _start;

        public NodeChildComparer(int start, int end)
        {
            _start = start;
            _end = end;
        }

        public int CompareTo(Node node)
        {
            if (node.TokenRange.Start.Offset < _start)
            {
                return 1;
            }

            if (node.TokenRange.End.Offset > _end)
            {
                return -1;
            }

            return 0;
        }
    }
}
