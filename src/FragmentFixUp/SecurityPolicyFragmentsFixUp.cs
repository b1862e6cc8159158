using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal partial class SecurityPolicyFragmentsFixUp :
        IFragmentFixUp<SecurityPolicyStatement>,
        IFragmentFixUp<SecurityPredicateAction>,
        IFragmentFixUp<SecurityPolicyOption>
    {
        /// <summary>
        /// Actions and options are fixed from the statement, because they are only reached through
        /// it here.
        /// </summary>
        public void FixUp(SecurityPolicyStatement fragment)
        {
            foreach (SecurityPredicateAction action in fragment.SecurityPredicateActions)
            {
                // Each action is fixed before any option, following the order of the two lists.
                FixUp(action);
            }
            foreach (SecurityPolicyOption option in fragment.SecurityPolicyOptions)
            {
                FixUp(option);
            }
        }

        public void FixUp(SecurityPredicateAction fragment)
        {
            // The parser starts an action at its function call, or at the target of a DROP; the
            // start moves back to the ADD, ALTER or DROP keyword so the action covers its clause.
            fragment
                .ShiftFragmentStartToToken(TSqlTokenType.Add, TSqlTokenType.Alter, TSqlTokenType.Drop);
        }

        public void FixUp(SecurityPolicyOption fragment)
        {
            // Moves the end of each option to its value.
            fragment
                .FixUpOptionFragmentEnd();
        }
    }
}
