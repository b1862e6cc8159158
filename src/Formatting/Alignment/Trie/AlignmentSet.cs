/*
 * Collects the formatting rules attached to one token range. These are single-valued rules
 * (relative alignment, whitespace, offset, collapse, offset-if-broken and a swapped token) plus
 * ordered lists of break rules and vertical links. Rule builders fill it in through the Add and
 * Set methods, and later passes read the properties. GetBreaksToApply yields the break rules that
 * are still pending. Each Set call replaces the previous single-valued rule, except that
 * whitespace merges with the earlier rule. Offsets can be raised to a minimum, added to, or reset
 * to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection.Rules;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Alignment.Trie
{
    internal class AlignmentSet
    {
        public TokenRange TokenRange { get; }
        /// <summary>
        /// Stays null until SetRelativeAlignment is called; a later call replaces the rule.
        /// </summary>
        public RelativeAlignmentRule Relative { get; private set; }
        public WhitespaceRule Whitespace { get; private set; }
        public OffsetRule Offset { get; private set; }
        public CollapseIfShortRule CollapseIfShort { get; private set; }
        public TSqlParserToken SwappedWith { get; private set; }
        public OffsetIfBrokenRule OffsetIfBroken { get; private set; }

        /// <summary>
        /// Kept in insertion order, and names need not be unique, so name lookups return the first
        /// match.
        /// </summary>
        private readonly IList<BreakRule> _breaks;
        public IEnumerable<BreakRule> Breaks { get { return _breaks; } }

        private readonly IList<VerticallyLinkedTokensRule> _verticals;
        public IEnumerable<VerticallyLinkedTokensRule> Verticals { get { return _verticals; } }

        public AlignmentSet(TokenRange tokenRange)
        {
            TokenRange = tokenRange;
            _breaks = new List<BreakRule>();
            _verticals = new List<VerticallyLinkedTokensRule>();
        }

        public IEnumerable<BreakRule> GetBreaksToApply()
        {
            // Where runs lazily, so a rule marked Performed during iteration is still skipped when
            // the sequence reaches it later; rules without break points are never returned.
            return _breaks.Where(breakRule => !breakRule.Performed && breakRule.BreakPoints.Any());
        }

        public BreakRule GetBreakerWithName(string name)
        {
            // Returns null when no rule has that name.
            return _breaks.FirstOrDefault(alignment => alignment.Name == name);
        }

        public VerticallyLinkedTokensRule GetVerticalAlignerWithName(string name)
        {
            return _verticals.FirstOrDefault(alignment => alignment.Name == name);
        }

        /// <summary>
        /// Builds a debug string from the offset, relative, whitespace, vertical and break rules
        /// that are set.
        /// </summary>
        public override string ToString()
        {
            var ruleStrings = new List<string>();

            if (Offset != null)
            {
                ruleStrings.Add(String.Format("Offset [{0}]", Offset));
            }

            if (Relative != null)
            {
                ruleStrings.Add(String.Format("RelativeRule [{0}]", Relative));
            }

            if (Whitespace != null)
            {
                ruleStrings.Add(String.Format("Whitespace [{0}]", Whitespace));
            }

            if (_verticals.Any())
            {
                ruleStrings.Add("_verticals [" + String.Join(", ", _verticals) + "]");
            }

            if (_breaks.Any())
            {
                ruleStrings.Add("_breaks [" + String.Join(", ", _breaks) + "]");
            }

            return String.Join(", ", ruleStrings);
        }

        public BreakRule AddBreakRule(BreakType breakType, string breakRuleName = null, int itemCount = 0)
        {
            // Appends a plain BreakRule; AddSimpleWrapBreakRule appends its subclass to the same
            // list.
            var newBreak = new BreakRule(breakType, breakRuleName, itemCount);
            _breaks.Add(newBreak);
            return newBreak;
        }

        public VerticallyLinkedTokensRule AddVerticallyLinkedTokens(
            string name = null,
            bool tabStop = false,
            bool fragmentWrapPoint = false)
        {
            var link = new VerticallyLinkedTokensRule(name, tabStop, fragmentWrapPoint);
            _verticals.Add(link);
            return link;
        }

        public void SwapToken(TSqlParserToken otherToken)
        {
            SwappedWith = otherToken;
        }

        public void SetWhitespace(
            int lineBreaksBefore = 0,
            bool spaceBefore = false,
            bool spaceAfter = false,
            bool tabStop = false)
        {
            // The new rule is merged with any existing rule (null the first time) through
            // CombineWith instead of replacing it.
            Whitespace = new WhitespaceRule(lineBreaksBefore, spaceBefore, spaceAfter, tabStop).CombineWith(Whitespace);
        }

        public void SetWhitespace(BeforeAndAfter spacingOptions)
        {
            // Sets only the spaces around the token, with no line breaks and no tab stop.
            SetWhitespace(0, spacingOptions.Before, spacingOptions.After);
        }

        public void SetRelativeAlignment(TSqlParserToken token, AlignmentType alignmentType = AlignmentType.LeftAligned)
        {
            // The anchor must start at or before this range. Example: for a range that starts at
            // offset 50, an anchor at 50 is accepted and one at 60 throws.
            if (token.Offset > TokenRange.Start.Offset)
            {
                throw new ArgumentException(String.Format("Cannot align to a future token '{0}' at line {1}, column {2}, offset {3}", token.Text, token.Line, token.Column,
                    token.Offset));
            }

            Relative = new RelativeAlignmentRule(token.AsAlignmentPoint(), alignmentType);
        }

        public void SetRelativeAlignment(TSqlFragment fragment, AlignmentType alignmentType = AlignmentType.LeftAligned)
        {
            // Anchors to the fragment's first non-whitespace token that is not a comment.
            var token = fragment.GetNonWhitespaceTokens().FirstNonComment();
            SetRelativeAlignment(token, alignmentType);
        }

        public void SetOffsetIfLarger(int minimumOffset)
        {
            // With no offset rule the current offset is 0. Example: a current offset of 4 stays 4
            // for a minimum of 2 and becomes 8 for a minimum of 8.
            var originalOffset = GetCurrentOffset();
            var maximumOffset = Math.Max(minimumOffset, originalOffset);
            SetOffset(maximumOffset);
        }

        public void AddOffset(int extraOffset)
        {
            // Offsets add up across calls. Example: starting from no rule, adding 4 and then -2
            // leaves 2, and the result can go below zero.
            var originalOffset = GetCurrentOffset();
            var newOffset = originalOffset + extraOffset;
            SetOffset(newOffset);
        }

        private void SetOffset(int offset)
        {
            // Each change creates a new OffsetRule instead of editing the old one.
            Offset = new OffsetRule(offset);
        }

        public void WithNoOffset()
        {
            SetOffset(0);
        }

        private int GetCurrentOffset()
        {
            return Offset == null ? 0 : Offset.Offset;
        }

        /// <summary>
        /// Replaces any earlier collapse rule.
        /// </summary>
        public void SetCollapse(int characterCount, bool isCollapseParenthesisContents = false)
        {
            CollapseIfShort = new CollapseIfShortRule(characterCount, isCollapseParenthesisContents);
        }

        public void SetOffsetIfBroken()
        {
            OffsetIfBroken = new OffsetIfBrokenRule();
        }

        public ExpandedSimpleWrapBreakRule AddSimpleWrapBreakRule(string name)
        {
            // Appended to the same break list as plain rules, so GetBreaksToApply and
            // GetBreakerWithName return it as well.
            var rule = new ExpandedSimpleWrapBreakRule(name);
            _breaks.Add(rule);
            return rule;
        }
    }
}
