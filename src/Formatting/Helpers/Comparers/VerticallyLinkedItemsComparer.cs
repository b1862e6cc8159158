/*
 * Orders vertically linked token rules, singly or in groups, by the offset of their first token. A
 * group is represented by its first rule holding more than one token. A group without such a rule
 * becomes null, and TokenComparer then treats it as equal to any other group.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.RuleCollection.Rules;

namespace Format.Engine.Formatting.Helpers.Comparers
{
    internal class VerticallyLinkedItemsComparer : IComparer<IEnumerable<VerticallyLinkedTokensRule>>, IComparer<VerticallyLinkedTokensRule>
    {
        public int Compare(IEnumerable<VerticallyLinkedTokensRule> x, IEnumerable<VerticallyLinkedTokensRule> y)
        {
            var rule = x.FirstOrDefault(r => r.Tokens.Count() > 1);
            var otherRule = y.FirstOrDefault(r => r.Tokens.Count() > 1); 

            return Compare(rule, otherRule);
        }

        public int Compare(VerticallyLinkedTokensRule x, VerticallyLinkedTokensRule y)
        {
            var tokenComparer = new TokenComparer();

            return tokenComparer.Compare(x?.Tokens.First(), y?.Tokens.First());
        }
    }
}
