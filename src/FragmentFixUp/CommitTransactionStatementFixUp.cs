/*
 * Extends a COMMIT statement by one token when it was written as COMMIT WORK.
 */
using System.Linq;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class CommitTransactionStatementFixUp : IFragmentFixUp<CommitTransactionStatement>
    {
        public void FixUp(CommitTransactionStatement fragment)
        {
            if (IsCommitWorkStatement(fragment))
            {
                FragmentHelpers.ShiftFragmentEndForwardBy(fragment, 1);
            }
        }

        private static bool IsCommitWorkStatement(CommitTransactionStatement fragment)
        {
            // A length of six characters means the fragment spans only the word COMMIT. The next
            // non-whitespace token after its first token is then compared to WORK without regard
            // to case. If there is no such token, the null checks make the result false.
            if (fragment.FragmentLength == 6)
            {
                var tokenAfterCommit = FragmentHelpers.GetNonWhitespaceTokensAfterToken(
                    fragment,
                    fragment.ScriptTokenStream[fragment.FirstTokenIndex],
                    false)
                    .FirstOrDefault();

                return tokenAfterCommit?.Text?.ToUpper() == "WORK";
            }

            return false;
        }
    }
}
