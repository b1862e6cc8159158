/*
 * Stores alignment sets in a tree of nested token ranges so that every set covering a given token
 * can be found. As the syntax tree is walked, FragmentStack raises push and pop events that keep a
 * stack of the fragment ranges currently open. Add uses that stack to choose where a new range's
 * node starts looking for its place. Place goes down the tree to the right child list and moves
 * under the new node any existing siblings that it encloses. A lookup map gives direct access to a
 * range's node, and ValuesForToken walks the tree from the root, collecting nodes from the
 * innermost outwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Helpers.Comparers;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Alignment.Trie
{
    internal class AlignmentSets : IEnumerable<IRangeWithAlignments>
    {
        public FragmentStack FragmentStack { get; }

        /// <summary>
        /// Holds the open fragment ranges, innermost on top. An entry's Node is null until an
        /// alignment set is created for exactly that range; the first entry's Node is the root.
        /// </summary>
        private readonly Stack<TokenRangeWithNode> _tokenRangeWithNodeStack = new Stack<TokenRangeWithNode>();
        private readonly Node _root;

        private class TokenRangeWithNode
        {
            public TokenRange TokenRange { get; }
            public Node Node { get; set; }

            public TokenRangeWithNode(TokenRange tokenRange)
            {
                TokenRange = tokenRange;
            }

            public override string ToString()
            {
                return $"TokenRange: {TokenRange}, Node: {Node}";
            }
        }

        /// <summary>
        /// Holds every created node; enumeration returns them in whatever order the Dictionary
        /// yields.
        /// </summary>
        private readonly IDictionary<TokenRange, Node> _valueLookup = new Dictionary<TokenRange, Node>();

        public AlignmentSets()
        {
            FragmentStack = new FragmentStack();
            // The root has no range and no set, and ValuesForToken never returns it.
            _root = new Node(null, null);
            FragmentStack.FragmentPushed += FragmentStackOnFragmentPushed;
            FragmentStack.FragmentPopped += FragmentStackOnFragmentPopped;
        }

        public IEnumerator<IRangeWithAlignments> GetEnumerator()
        {
            return _valueLookup.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Creates the set the first time a range is requested, which needs a fragment to be
        /// pushed, because Add peeks the stack and Stack.Peek throws when the stack is empty.
        /// </summary>
        public AlignmentSet GetOrCreateAlignmentSet(TokenRange tokenRange)
        {
            Node node;
            if (!_valueLookup.TryGetValue(tokenRange, out node))
            {
                Add(tokenRange);
                return _valueLookup[tokenRange].Alignments;
            }
            return node.Alignments;
        }

        public AlignmentSet GetAlignmentSet(TokenRange tokenRange)
        {
            // Throws KeyNotFoundException for a range that was never created.
            return _valueLookup[tokenRange].Alignments;
        }

        private void FragmentStackOnFragmentPushed(TSqlFragment sqlFragment)
        {
            TokenRange fragmentTokenRange = sqlFragment.AsTokenRange();
            // Consecutive fragments that cover the same tokens share one stack entry. Example: a
            // statement whose only child spans the same tokens pushes once.
            if(_tokenRangeWithNodeStack.Count == 0 || !Equals(_tokenRangeWithNodeStack.Peek().TokenRange, fragmentTokenRange))
            {
                var item = new TokenRangeWithNode(fragmentTokenRange);
                //Make the root entry in the stack
                if (_tokenRangeWithNodeStack.Count == 0)
                {
                    // Giving the bottom entry the root means Add always finds a usable parent.
                    item.Node = _root;
                }
                _tokenRangeWithNodeStack.Push(item);
            }
        }

        private void FragmentStackOnFragmentPopped(TSqlFragment sqlFragment)
        {
            TokenRange fragmentTokenRange = sqlFragment.AsTokenRange();
            // Because same-range fragments share one entry, the first of them to be popped removes
            // it, and the later pops leave the stack unchanged.
            if (Equals(_tokenRangeWithNodeStack.Peek().TokenRange, fragmentTokenRange))
            {
                _tokenRangeWithNodeStack.Pop();
            }
        }

        private void Add(TokenRange tokenRange)
        {
            var newSets = new AlignmentSet(tokenRange);
            var newNode = new Node(tokenRange, newSets);
            var tokenRangeWithStackTop = _tokenRangeWithNodeStack.Peek();
            // Recording the node on its own stack entry lets ranges added later while this
            // fragment is open be placed under it.
            if (Equals(tokenRangeWithStackTop.TokenRange,tokenRange))
            {
                tokenRangeWithStackTop.Node = newNode;
            }

            int startOffset = tokenRange.Start.Offset;
            // Stack enumeration goes from top to bottom, so the innermost open range that holds
            // the start offset and already has a node is chosen. When the new range equals the top
            // entry, this loop places nothing and the search starts from the root.
            foreach (var tokenRangeWithNode in _tokenRangeWithNodeStack)
            {
                if (!Equals(tokenRangeWithStackTop.TokenRange, tokenRange) &&
                    tokenRangeWithNode.TokenRange.Contains(startOffset) && tokenRangeWithNode.Node != null)
                {
                    Place(newNode, tokenRangeWithNode.Node);
                    return;
                }
            }

            // Place goes down from the root, so the node still ends up nested under any existing
            // range it belongs in.
            Place(newNode, _root);
        }

        private void Place(Node node, Node nodeToPlaceIn)
        {
            TokenRange tokenRange = node.TokenRange;
            IList<Node> children;
            int index;
            while (true)
            {
                // Goes down one level each time a child matches the new range. Children refers to
                // the final node's child list after the loop.
                children = nodeToPlaceIn.Children.Values;
                index = children.BinaryIndexOf(new NodeComparer(tokenRange.Start.Offset, tokenRange.End.Offset));
                if (index == -1)
                    break;
                nodeToPlaceIn = children[index];
            }

            //This block will move (and re-calculate its index) nodes that need to be moved to inside the new node
            if (nodeToPlaceIn.Children.Count > 0)
            {
                // Values is a live view of the SortedList, so after each RemoveAt the search runs
                // again on the shrunken list until no child matches.
                index =
                    children.BinaryIndexOf(new NodeChildComparer(tokenRange.Start.Offset, tokenRange.End.Offset));
                while (index != -1)
                {
                    var childNode = children[index];
                    nodeToPlaceIn.Children.RemoveAt(index);
                    node.Children.Add(childNode.TokenRange,childNode);
                    index = children.BinaryIndexOf(new NodeChildComparer(tokenRange.Start.Offset, tokenRange.End.Offset));
                }
            }

            nodeToPlaceIn.Children.Add(tokenRange, node);
            // Dictionary.Add throws on a duplicate range; GetOrCreateAlignmentSet checks the map
            // first, so each range is added once.
            _valueLookup.Add(tokenRange, node);
        }

        /// <summary>
        /// Children are added before their parents, so inner nodes come before outer ones. Example:
        /// a token inside an expression inside a statement yields the expression node and then the
        /// statement node.
        /// </summary>
        public IList<IRangeWithAlignments> ValuesForToken(TSqlParserToken token)
        {
            var result = new List<IRangeWithAlignments>();
            ValuesForToken(token.Offset, _root, result);
            return result;
        }

        private void ValuesForToken(int tokenOffset, Node nodeToCheck, ICollection<IRangeWithAlignments> values)
        {
            var children = nodeToCheck.Children.Values;
            // Searches with a zero-width range at the token's offset. The siblings on either side
            // are checked too, because ranges can overlap.
            var index = children.BinaryIndexOf(new NodeComparer(tokenOffset, tokenOffset));
            if (index != -1)
            {
                var node = children[index];
                var nodeBefore = CheckForAdjacentMatchBefore(children, index, tokenOffset);
                if (nodeBefore != null)
                {
                    ValuesForToken(tokenOffset, nodeBefore, values);
                }
                ValuesForToken(tokenOffset, node, values);

                var nodeAfter = CheckForAdjacentMatchAfter(children, index, tokenOffset);
                if (nodeAfter != null)
                {
                    ValuesForToken(tokenOffset, nodeAfter, values);
                }

            }
            // Every matched node other than the root is added after its descendants.
            if (!ReferenceEquals(nodeToCheck, _root))
            {
                values.Add(nodeToCheck);
            }
        }

        [SuppressMessage("ReSharper", "IntroduceOptionalParameters.Local")]
        //This method is here because the way that nodes are assigned to locations in the trie can sometimes cause a single token 
        //to belong to multiple nodes. This is because the end of one node may not always be immediately adjacent to the beginning
        //of another node, even where it's obvious to users that they should be. we need to continually search for any node with a
        //'contains' match in order to identify these cases.
        private static Node CheckForAdjacentMatchBefore(IList<Node> children, int index, int tokenOffset)
        {
            if (index == 0)
                return null;
            var node = children[index - 1];
            if (node.TokenRange.Contains(tokenOffset))
                return node;
            return null;
        }

        private static Node CheckForAdjacentMatchAfter(IList<Node> children, int index, int tokenOffset)
        {
            // Only the sibling directly after the match is checked, just as only the one directly
            // before is checked above.
            if (index >= children.Count - 1)
                return null;
            var node = children[index + 1];
            if (node.TokenRange.Contains(tokenOffset))
                return node;
            return null;
        }
    }
}
