/*
 * Trims the end of an IF statement whose final branch is ALTER EVENT SESSION ... START or STOP
 * written without a semicolon, so that the IF ends at the state keyword.
 */
using System.Linq;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal sealed class IfStatementFixUp : IFragmentFixUp<IfStatement>
    {
        public void FixUp(IfStatement fragment)
        {
            AlterEventSessionStatement session = GetFinalStatement(fragment) as AlterEventSessionStatement;
            // Any other final statement, including a block, leaves the fragment as parsed.
            if (session is null)
            {
                return;
            }

            if (session.StatementType == AlterEventSessionStatementType.AlterStateIsStart ||
                session.StatementType == AlterEventSessionStatementType.AlterStateIsStop)
            {
                if (fragment.GetNonWhitespaceTokens().Last().TokenType != TSqlTokenType.Semicolon)
                {
                    // 'ALTER EVENT SESSION ... START'|'ALTER EVENT SESSION ... STOP' is not terminated by a
                    // semicolon, so the end is shifted back to the state token.
                    fragment.ShiftFragmentEndToToken("START", "STOP");
                }
            }
        }

        /// <summary>
        /// Follows the ELSE IF chain to its tail. IF a X ELSE IF b Y ELSE Z returns Z, and IF a X
        /// ELSE IF b Y returns Y, which is the THEN branch of the last nested IF.
        /// </summary>
        private static TSqlStatement GetFinalStatement(IfStatement fragment)
        {
            IfStatement current = fragment;

            while (true)
            {
                if (!(current.ElseStatement is IfStatement next))
                {
                    return current.ElseStatement ?? current.ThenStatement;
                }
                current = next;
            }
        }
    }
}
