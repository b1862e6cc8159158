/*
 * For a trigger body with a LOGON action, sets the position of the first trigger action to the
 * first LOGON identifier in the body.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Collections.Generic;
using System.Linq;

namespace Format.Engine.FragmentFixUp
{
    class TriggerStatementBodyFixUp : IFragmentFixUp<TriggerStatementBody>
    {
        public void FixUp(TriggerStatementBody fragment)
        {
            if (IsLogonTrigger(fragment.TriggerActions))
            {
                TSqlParserToken logonToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("LOGON");
                FragmentHelpers.PopulateTokenInformationFromToken(fragment.TriggerActions.First(), logonToken);
            }
        }

        private static bool IsLogonTrigger(IEnumerable<TriggerAction> triggerActions)
        {
            // This is true if at least one action is of type LogOn; an empty list gives false.
            return triggerActions.Any(action => action.TriggerActionType == TriggerActionType.LogOn);
        }
    }
}
