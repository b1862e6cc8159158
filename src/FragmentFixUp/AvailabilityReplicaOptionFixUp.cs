/*
 * Sets where an availability replica option fragment starts. SECONDARY_ROLE and PRIMARY_ROLE
 * options are moved to their role keyword, and every other kind goes through
 * FragmentHelpers.FixUpOptionFragmentStart.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class AvailabilityReplicaOptionFixUp : IFragmentFixUp<AvailabilityReplicaOption>
    {
        public void FixUp(AvailabilityReplicaOption fragment)
        {
            switch (fragment.OptionKind)
            {
                // The two role options find their keyword by its text, passed as a one-element
                // array of candidate words, not by token type.
                case AvailabilityReplicaOptionKind.SecondaryRole:
                    FragmentHelpers.ShiftFragmentStartToToken(fragment, new[] { "SECONDARY_ROLE" });
                    break;
                case AvailabilityReplicaOptionKind.PrimaryRole:
                    FragmentHelpers.ShiftFragmentStartToToken(fragment, new[] { "PRIMARY_ROLE" });
                    break;
                default:
                    FragmentHelpers.FixUpOptionFragmentStart(fragment);
                    break;
            }
        }
    }
}
