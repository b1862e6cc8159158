/*
 * Compares a fixed start/end pair with a trie node's token range. It gives -1 when start lies
 * before the node's start, else 1 when end runs past the node's end, else 0. With start 10 and end
 * 25, a node at 10..20 gives 1 and one at 12..30 gives -1.
 */
using Format.Engine.Formatting.Alignment.Trie;

namespace Format.Engine.Formatting.Helpers.Comparers
{
    internal class NodeComparer : INodeComparer
    {
        private readonly int _end;
        private readonly int _start;

        public NodeComparer(int start, int end)
        {
            _start = start;
            _end = end;
        }

        public int CompareTo(Node node)
        {
            //order by start, but if same start then by  end.
            if (_start < node.TokenRange.Start.Offset)
            {
                return -1;
            }

            if (_end > node.TokenRange.End.Offset)
            {
                return 1;
            }

            return 0;
        }
    }
}
