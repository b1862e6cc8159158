/*
 * A TSqlFragment with no syntax of its own, laid over an existing token stream so that an
 * arbitrary token span can be handled like a parsed fragment.
 */
using System;
using System.Collections.Generic;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleCollection
{
    internal class FakeFragment : TSqlFragment
    {
        public FakeFragment(IList<TSqlParserToken> scriptTokenStream)
        {
            ScriptTokenStream = scriptTokenStream;
        }

        /// <summary>
        /// Both boundary tokens are required. Their indexes are found by a binary search of the
        /// stream, so they must be tokens of that stream.
        /// </summary>
        public FakeFragment(IList<TSqlParserToken> scriptTokenStream, TSqlParserToken firstToken, TSqlParserToken lastToken)
        {
            if (firstToken == null)
            {
                throw new ArgumentNullException("firstToken");
            }
            if (lastToken == null)
            {
                throw new ArgumentNullException("lastToken");
            }
            ScriptTokenStream = scriptTokenStream;
            FirstTokenIndex = ScriptTokenStream.BinaryIndexOf(firstToken);
            LastTokenIndex = ScriptTokenStream.BinaryIndexOf(lastToken);
        }
    }
}
