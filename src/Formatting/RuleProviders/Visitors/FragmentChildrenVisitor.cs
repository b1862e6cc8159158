/*
 * Walks a fragment tree, records each node it visits in visiting order, and tracks the token span
 * those nodes cover. Callers can then read the earliest and latest non-whitespace tokens of
 * everything visited.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders.Visitors
{
    internal class FragmentChildrenVisitor : TSqlFragmentVisitor
    {
        public FragmentChildrenVisitor()
        {
            Fragments = new List<TSqlFragment>();
        }

        public List<TSqlFragment> Fragments { get; }
        public TSqlParserToken FirstToken { get; private set; }

        public TSqlParserToken LastToken { get; private set; }

        public override void Visit(TSqlFragment node)
        {
            Fragments.Add(node);

            // Nodes without token information stay in Fragments but leave the token span
            // unchanged.
            if (!node.HasTokenInformation())
            {
                return;
            }

            // Spans combine by offset, so nodes covering 10–20 and 5–15 give a FirstToken at 5 and
            // a LastToken at 20.
            var firstToken = node.GetNonWhitespaceTokens().FirstOrDefault();
            if (FirstToken == null || firstToken.Offset < FirstToken.Offset)
            {
                FirstToken = firstToken;
            }

            var lastToken = node.GetNonWhitespaceTokensReversed().FirstOrDefault();
            if (LastToken == null || lastToken.Offset > LastToken.Offset)
            {
                LastToken = lastToken;
            }
        }
    }
}
