using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;


namespace Format.Engine.Formatting.RuleCollection.Rules
{

    /* The rule applied determines whether:
     *  A) -> The tokens (breakpoints) specified should be allowed to take up their own line.
     *          e.g.       SELECT a, [b], COUNT(c) => COUNT(c) is alowed to take up its own line
     * 
     *  B) or if they ARE an entire fragment by themselves that the fragment should be allowed to take up an entire line, and if the length of this fragment
     *       will exceed the screen limit, then they should take up their own line. e.g. (BREAK ON RULE)
     *          
     *                      SELECT a, [b], COUNT(c) => if the length of 'COUNT(c)' exceeds the screen width, then it should be allowed to take up its own line.
     *                                                => In the case that 'COUNT(c)' does not take up the entire screen width then there should not be a line break. 
     */
    class BreakRule
    {
        /// <summary>
        /// A set, so registering the same token twice leaves one break point.
        /// </summary>
        readonly HashSet<TSqlParserToken> _breakPoints = new HashSet<TSqlParserToken>();
        readonly int _itemCount;

        public BreakType BreakType { get; }
        public bool HasMultipleItems => _itemCount > 1;
        public string Name { get; }
        public bool Performed { get; set; }

        public IEnumerable<TSqlParserToken> BreakPoints
        {
            // Sorted by source offset on every read, so callers get break points in script order
            // whatever order they were added.
            get { return _breakPoints.OrderBy(point => point.Offset); }
        }

        public BreakRule(BreakType breakType, string name = null, int itemCount = 0)
        {
            BreakType = breakType;
            Name = name;
            _itemCount = itemCount;
        }

        /// <summary>
        /// Null, empty and end-of-file tokens are ignored, so callers may pass the result of a
        /// lookup without checking it.
        /// </summary>
        public void BreakOn(TSqlParserToken breakPoint)
        {
            if (breakPoint == null || TSqlTokenHelpers.IsEmpty(breakPoint) || TSqlTokenHelpers.IsOfType(breakPoint, TSqlTokenType.EndOfFile))
            {
                return;
            }

            _breakPoints.Add(breakPoint);
        }

        /// <summary>
        /// Both ChopIfLong and ChopIfLongOrMultipleLines count as chop-if-long.
        /// </summary>
        public bool IsChopIfLongBreakType()
        {
            switch (BreakType)
            {
                case BreakType.ChopIfLong:
                case BreakType.ChopIfLongOrMultipleLines:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only ChopIfLong; ChopIfLongOrMultipleLines is deliberately excluded here unlike in
        /// IsChopIfLongBreakType.
        /// </summary>
        public bool IsChopIfContainsNewLinesBreakType()
        {
            switch (BreakType)
            {
                case BreakType.ChopIfLong:
                    return true;
                default:
                    return false;
            }
        }

        /* The rule specifies whether to expand an unformatted obfuscated statement out into a multi line statement.
         * 
         * 
         * E.g 
         * 
         *      UPDATE      a SET b = c, d = e
         *              =>  UPDATE a 
         *                      SET 
         *                          b = c, 
         *                          d = e
         * 
         *      EXEC          @a = 12, @b = 314
         *              =>    EXEC 
         *                          @a = 12, 
         *                          @b = 314
         * 
         */
        public bool IsChopMultipleLinesBreakType()
        {
            switch (BreakType)
            {
                case BreakType.ChopIfMultipleLines:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Breaks on the fragment's first non-whitespace, non-comment token; if there is none, the
        /// null is dropped by BreakOn.
        /// </summary>
        public void BreakOn(TSqlFragment fragment)
        {
            BreakOn(fragment.GetNonWhitespaceTokens().FirstNonComment());
        }

        public override string ToString()
        {
            // Text order follows the hash set, not source offset.
            if (_breakPoints.Count >= 2)
            {
                return $"{BreakType} on [{string.Join(", ", _breakPoints.Select(point => point.Text))}]";
            }

            if (_breakPoints.Count >= 1)
            {
                return $"{BreakType} on {_breakPoints.ElementAt(0).Text}";
            }
            return $"{BreakType} (no BreakPoint tokens)";
        }
    }
}
