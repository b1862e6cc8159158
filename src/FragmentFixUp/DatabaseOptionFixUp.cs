/*
 * Corrects token ranges for database options, database scoped configuration SET statements and
 * Remote Data Archive settings. Plain DatabaseOption kinds fall into groups. The long list of
 * simple options has its start moved back one token when the range holds a single token. WITNESS
 * and PARTNER start at their keyword, DELAYED_DURABILITY and QUERY_STORE go through
 * FixUpOptionFragmentStart, and any other kind is left alone. The other two fix-ups build ranges
 * for inner options from keywords found in the enclosing fragment.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class DatabaseOptionFixUp :
        IFragmentFixUp<DatabaseOption>,
        IFragmentFixUp<AlterDatabaseScopedConfigurationSetStatement>,
        IFragmentFixUp<RemoteDataArchiveDatabaseOption>
    {
        public void FixUp(DatabaseOption fragment)
        {
            switch (fragment.OptionKind)
            {
                case DatabaseOptionKind.CursorCloseOnCommit:
                case DatabaseOptionKind.AutoClose:
                case DatabaseOptionKind.AutoCreateStatistics:
                case DatabaseOptionKind.AutoShrink:
                case DatabaseOptionKind.AutoUpdateStatistics:
                case DatabaseOptionKind.AutoUpdateStatisticsAsync:
                case DatabaseOptionKind.AnsiNullDefault:
                case DatabaseOptionKind.AnsiNulls:
                case DatabaseOptionKind.AnsiPadding:
                case DatabaseOptionKind.AnsiWarnings:
                case DatabaseOptionKind.ArithAbort:
                case DatabaseOptionKind.ConcatNullYieldsNull:
                case DatabaseOptionKind.NumericRoundAbort:
                case DatabaseOptionKind.QuotedIdentifier:
                case DatabaseOptionKind.RecursiveTriggers:
                case DatabaseOptionKind.TornPageDetection:
                case DatabaseOptionKind.DBChaining:
                case DatabaseOptionKind.Trustworthy:
                case DatabaseOptionKind.DateCorrelationOptimization:
                case DatabaseOptionKind.AllowSnapshotIsolation:
                case DatabaseOptionKind.ReadCommittedSnapshot:
                case DatabaseOptionKind.Encryption:
                case DatabaseOptionKind.HonorBrokerPriority:
                case DatabaseOptionKind.CursorDefault:
                case DatabaseOptionKind.Recovery:
                case DatabaseOptionKind.PageVerify:
                case DatabaseOptionKind.Parameterization:
                    // Only a range whose start and end token are the same is widened.
                    // ShiftFragmentStartBackByOne then takes in the token before it, and a range
                    // of more than one token keeps its start.
                    if (FragmentHelpers.StartTokenIsEndToken(fragment))
                    {
                        FragmentHelpers.ShiftFragmentStartBackByOne(fragment);
                    }
                    break;
                case DatabaseOptionKind.Witness:
                    FragmentHelpers.ShiftFragmentStartToToken(fragment, new[] { "WITNESS" });
                    break;
                case DatabaseOptionKind.Partner:
                    FragmentHelpers.ShiftFragmentStartToToken(fragment, new[] { "PARTNER" });
                    break;
                // These two kinds use the generic start fix-up rather than a search for their
                // keyword by text.
                case DatabaseOptionKind.DelayedDurability:
                case DatabaseOptionKind.QueryStore:
                    FragmentHelpers.FixUpOptionFragmentStart(fragment);
                    break;
                // Kinds not listed above keep the range the parser gave them.
                default:
                    break;
            }
        }

        public void FixUp(AlterDatabaseScopedConfigurationSetStatement fragment)
        {
            // The statement's end is fixed first, and only then is its option's range filled in
            // from the statement's tokens.
            FragmentHelpers.FixUpOptionFragmentEnd(fragment);

            // The comparison is ordinal and case-sensitive, and a null Option or GenericOptionKind
            // skips it. Only IDENTITY_CACHE gets a range built from its keyword inside the
            // statement.
            if (fragment.Option?.GenericOptionKind?.Value == "IDENTITY_CACHE")
            {
                FragmentHelpers.PopulateTokenInformationForOption(fragment.Option, fragment, new[] { "IDENTITY_CACHE" });
            }
        }

        public void FixUp(RemoteDataArchiveDatabaseOption fragment)
        {
            foreach (var setting in fragment.Settings)
            {
                // Each setting's range comes from its keyword, found within the enclosing option.
                // Setting kinds other than these three are not touched.
                switch (setting.SettingKind)
                {
                    case RemoteDataArchiveDatabaseSettingKind.Credential:
                        FragmentHelpers.PopulateTokenInformationForOption(setting, fragment, new[] { "CREDENTIAL" });
                        break;
                    case RemoteDataArchiveDatabaseSettingKind.FederatedServiceAccount:
                        FragmentHelpers.PopulateTokenInformationForOption(setting, fragment, new[] { "FEDERATED_SERVICE_ACCOUNT" });
                        break;
                    case RemoteDataArchiveDatabaseSettingKind.Server:
                        FragmentHelpers.PopulateTokenInformationForOption(setting, fragment, new[] { "SERVER" });
                        break;
                }
            }
            
        }

    }
}
