/*
 * Collects two sets of tokens, alignment points and unaligned line end points, along with a name
 * and two flags fixed at construction.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.TransactSql.ScriptDom;


namespace Format.Engine.Formatting.RuleCollection.Rules
{
    class VerticallyLinkedTokensRule
    {
        /// <summary>
        /// Hash sets make repeated adds of the same token harmless and keep no insertion order.
        /// </summary>
        private readonly HashSet<TSqlParserToken> _tokens = new HashSet<TSqlParserToken>();
        private readonly HashSet<TSqlParserToken> _unalignedLineEndPoints = new HashSet<TSqlParserToken>();

        public string Name { get; }
        public bool AsTabStop { get; }
        public bool AsFragmentWrapPoint { get; }
        public IEnumerable<TSqlParserToken> Tokens { get { return _tokens; } }
        public IEnumerable<TSqlParserToken> UnalignedLineEndPoints { get { return _unalignedLineEndPoints; } }

        public VerticallyLinkedTokensRule(string name = null, bool tabStop = false, bool fragmentWrapPoint = false)
        {
            Name = name;
            AsTabStop = tabStop;
            AsFragmentWrapPoint = fragmentWrapPoint;
        }

        public void AddAlignmentPoint(TSqlParserToken token)
        {
            _tokens.Add(token);
        }

        public void AddUnalignedLineEndPoint(TSqlParserToken token)
        {
            _unalignedLineEndPoints.Add(token);
        }

        /// <summary>
        /// Searches only the alignment points; unaligned line end points are not checked.
        /// </summary>
        public bool Contains(TSqlParserToken token)
        {
            return _tokens.Contains(token);
        }
        
        public override string ToString()
        {
            // The count covers alignment points only.
            return $"Vertically Linked. Count: {_tokens.Count}";
        }
    }
}
