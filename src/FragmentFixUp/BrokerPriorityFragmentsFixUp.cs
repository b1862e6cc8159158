/*
 * Fills in and widens the token ranges of broker priority statements and their parameters. The
 * statement fix-up gives each parameter that lacks token information a range starting at its
 * keyword, which is looked up by parameter type. When there are no parameters at all, it stretches
 * the statement's end to a following CONVERSATION identifier. Each parameter's start also goes
 * through FixUpOptionFragmentStart.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class BrokerPriorityFragmentsFixUp :
        IFragmentFixUp<BrokerPriorityStatement>,
        IFragmentFixUp<BrokerPriorityParameter>
    {
        /// <summary>
        /// Keyword text for each parameter type. If a parameter without token information has a
        /// type missing from this map, the lookup throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<BrokerPriorityParameterType, string> s_ParameterKeywords = new Dictionary<BrokerPriorityParameterType, string>
        {
            { BrokerPriorityParameterType.ContractName, "CONTRACT_NAME" },
            { BrokerPriorityParameterType.LocalServiceName, "LOCAL_SERVICE_NAME" },
            { BrokerPriorityParameterType.RemoteServiceName, "REMOTE_SERVICE_NAME" },
            { BrokerPriorityParameterType.PriorityLevel, "PRIORITY_LEVEL" }
        };

        public void FixUp(BrokerPriorityStatement fragment)
        {
            // The parser gives a parameter set to ANY or DEFAULT no token range, so its range is
            // taken from its keyword to the value.
            foreach (BrokerPriorityParameter parameter in fragment.BrokerPriorityParameters.Where(parameter => !parameter.HasTokenInformation()))
            {
                parameter.PopulateTokenInformationForOption(fragment, s_ParameterKeywords[parameter.ParameterType]);
            }

            // With at least one parameter, the statement keeps the end the parser gave it.
            if (fragment.BrokerPriorityParameters.Any())
            {
                return;
            }

            // Stop broken statements "ALTER BROKER PRIORITY priorityName" breaking formatting
            var conversationIdentifier = FragmentHelpers.GetNonWhitespaceTokensAfterFragment(fragment)
                .FirstIdentifierToken("CONVERSATION");
            FragmentHelpers.ShiftFragmentEndToToken(fragment, conversationIdentifier);
        }

        public void FixUp(BrokerPriorityParameter fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);
        }
    }
}
