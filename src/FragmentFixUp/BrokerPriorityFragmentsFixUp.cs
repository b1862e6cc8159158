using System.Linq;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    /// <summary>
    /// Position fixes for broker priority statements and their parameters.
    /// </summary>
    internal class BrokerPriorityFragmentsFixUp :
        IFragmentFixUp<BrokerPriorityStatement>,
        IFragmentFixUp<BrokerPriorityParameter>
    {

        public void FixUp(BrokerPriorityStatement fragment)
        {
            // With parameters present the statement end is left as parsed; only the parameterless
            // form is extended.
            if (fragment.BrokerPriorityParameters.Any())
            {
                return;
            }

            // Stop broken statements "ALTER BROKER PRIORITY priorityName" breaking formatting
            var conversationIdentifier = FragmentHelpers.GetNonWhitespaceTokensAfterFragment(fragment)
                .FirstIdentifierToken("CONVERSATION");
            // Extends the end to the CONVERSATION keyword that follows the fragment.
            FragmentHelpers.ShiftFragmentEndToToken(fragment, conversationIdentifier);
        }

        public void FixUp(BrokerPriorityParameter fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);
        }
    }
}
