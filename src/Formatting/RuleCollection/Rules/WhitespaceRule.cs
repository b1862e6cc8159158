/*
 * An immutable set of whitespace wishes for a token: line breaks before it, a space on each side
 * and a tab-stop flag. CombineWith merges two rules into a new one.
 */
using System;

namespace Format.Engine.Formatting.RuleCollection.Rules
{
    public class WhitespaceRule
    {
        public int LineBreaksBefore { get; }
        public bool SpaceBefore { get; }
        public bool SpaceAfter { get; }
        public bool TabStop { get; }

        public WhitespaceRule(int lineBreaksBefore = 0, bool spaceBefore = false, bool spaceAfter = false, bool tabStop = false)
        {
            LineBreaksBefore = lineBreaksBefore;
            SpaceBefore = spaceBefore;
            SpaceAfter = spaceAfter;
            TabStop = tabStop;
        }

        /// <summary>
        /// Merging keeps the larger line-break count and ORs each flag. For example, (1 line, space
        /// before) combined with (2 lines, space after) gives 2 lines with both spaces. A null
        /// other returns this rule unchanged.
        /// </summary>
        public WhitespaceRule CombineWith(WhitespaceRule other)
        {
            if (other == null)
            {
                return this;
            }

            var lineBreaksBefore = Math.Max(LineBreaksBefore, other.LineBreaksBefore);
            var spaceBefore = SpaceBefore || other.SpaceBefore;
            var spaceAfter = SpaceAfter || other.SpaceAfter;
            var tabStop = TabStop || other.TabStop;
            return new WhitespaceRule(lineBreaksBefore, spaceBefore, spaceAfter, tabStop);
        }

        public override string ToString()
        {
            // The space flags print as 1 or 0.
            return string.Format("Spaces: {0} => {1}, Lines before: {2}", SpaceBefore ? 1 : 0, SpaceAfter ? 1 : 0, LineBreaksBefore);
        }
    }
}
