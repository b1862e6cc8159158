/*
 * Adjusts the token ranges of backup and restore fragments. Device, backup option and most file
 * info fragments share FixUpOptionFragmentStart, while restore MOVE options look backwards for
 * their own keyword.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class BackupRestoreFragmentsFixUp :
        IFragmentFixUp<DeviceInfo>,
        IFragmentFixUp<BackupOption>,
        IFragmentFixUp<RestoreOption>,
        IFragmentFixUp<BackupRestoreFileInfo>
    {
        public void FixUp(DeviceInfo fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);
        }

        public void FixUp(BackupOption fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);
        }

        public void FixUp(RestoreOption fragment)
        {
            // For MOVE, the start becomes the first MOVE identifier among the non-whitespace
            // tokens before the fragment, in place of the generic option fix-up.
            if (fragment.OptionKind == RestoreOptionKind.Move)
            {
                var moveTerm = FragmentHelpers.GetNonWhitespaceTokensBeforeFragment(fragment)
                    .FirstIdentifierToken("MOVE");

                FragmentHelpers.ShiftFragmentStartToToken(fragment, moveTerm);
            }
            else
            {
                FragmentHelpers.FixUpOptionFragmentStart(fragment);
            }
        }

        public void FixUp(BackupRestoreFileInfo fragment)
        {
            switch (fragment.ItemKind)
            {
                // None and ReadWriteFileGroups items keep the range the parser gave them.
                case BackupRestoreItemKind.None:
                case BackupRestoreItemKind.ReadWriteFileGroups:
                    break;
                default:
                    FragmentHelpers.FixUpOptionFragmentStart(fragment);
                    break;
            }
        }
    }
}
