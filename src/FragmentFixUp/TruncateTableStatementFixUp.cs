/*
 * Extends a TRUNCATE TABLE statement that has partition ranges so that its end passes the closing
 * parentheses after the last range. It does this only when the statement does not already end past
 * that range.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;

namespace Format.Engine.FragmentFixUp
{
    class TruncateTableStatementFixUp : IFragmentFixUp<TruncateTableStatement>
    {
        public void FixUp(TruncateTableStatement fragment)
        {
            if (fragment.PartitionRanges.Any())
            {
                int partitionEnd = fragment.PartitionRanges.Last().LastTokenIndex;
                // A statement already ending beyond the last range is left alone.
                if (fragment.LastTokenIndex <= partitionEnd)
                {
                    // The search starts one token past the range end. In WITH (PARTITIONS (2, 4 TO
                    // 6)) the first right parenthesis found closes the partition list and the
                    // second closes WITH, and the statement end moves to the second. If either
                    // parenthesis is missing, the statement is left unchanged.
                    FragmentHelpers.TokenInfo tokenInfo = FragmentHelpers.FindTokenInfoInOutOfScopeFragment(fragment, TSqlTokenType.RightParenthesis, partitionEnd + 1);

                    if (tokenInfo != null)
                    {
                        tokenInfo = FragmentHelpers.FindTokenInfoInOutOfScopeFragment(fragment, TSqlTokenType.RightParenthesis, tokenInfo.Index + 1);
                        if (tokenInfo != null)
                        {
                            FragmentHelpers.ShiftFragmentEndToToken(fragment, tokenInfo.Token);
                        }
                    }
                }
            }
        }
    }
}
