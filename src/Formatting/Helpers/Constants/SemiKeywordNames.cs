/*
 * Holds upper-case SQL words as compile-time string constants in one static class. Each member is
 * a const, so the compiler copies its value into every place that uses it, and the class has no
 * state or initialisation order to respect. Changing a value therefore takes effect only in code
 * that is recompiled against it. The values cover option and clause words, date and time unit
 * words in singular and plural form, and one word for an unlimited setting.
 */
namespace Format.Engine.Formatting.Helpers.Constants
{
    /// <summary>
    /// Lookup to avoid using StringComparer while trying to get formatReason.
    /// When performing format reasons text comparison -> we do not want to fallback to sensitivity options.
    /// </summary>
    internal static class SemiKeywordNames
    {
        /// <summary>
        /// Every value is upper case, with underscores between words where it has several. A
        /// comparison that does not fold case matches only text already in this form: "ACTIVATION"
        /// equals Activation, but "activation" does not.
        /// </summary>
        public const string Activation = "ACTIVATION";
        public const string Action = "ACTION";
        public const string Active = "ACTIVE";
        public const string Address = "ADDRESS";
        public const string Affinity = "AFFINITY";
        public const string After = "AFTER";
        /// <summary>
        /// Entries are only roughly alphabetical (At comes before Asymmetric, Returns before
        /// Remove, SystemVersioning before SystemTime). Scan the whole class before adding a word,
        /// so the same text is not declared twice under two names.
        /// </summary>
        public const string At = "AT";
        public const string Asymmetric = "ASYMMETRIC";
        public const string Authentication = "AUTHENTICATION";
        /// <summary>
        /// The C# name drops the underscores that the value keeps. For example,
        /// AutoCreateStatistics holds AUTO_CREATE_STATISTICS. Only the value takes part in text
        /// matching, so a misspelt value breaks matching even when the member name looks right.
        /// </summary>
        public const string AutoCreateStatistics = "AUTO_CREATE_STATISTICS";
        public const string Bypass = "BYPASS";
        public const string BrokerInstance = "BROKER_INSTANCE";
        public const string Certificate = "CERTIFICATE";
        public const string ChangeTracking = "CHANGE_TRACKING";
        public const string ColumnSet = "COLUMN_SET";
        public const string Concat = "CONCAT";
        public const string Conversation = "CONVERSATION";
        public const string ConversationGroupId = "CONVERSATION_GROUP_ID";
        public const string ConversationHandle = "CONVERSATION_HANDLE";
        public const string Cookie = "COOKIE";
        public const string Credential = "CREDENTIAL";
        public const string DataConsistencyCheck = "DATA_CONSISTENCY_CHECK";
        public const string Decryption = "DECRYPTION";
        public const string DelayedDurability = "DELAYED_DURABILITY";
        public const string DirectoryName = "DIRECTORY_NAME";
        public const string Disable = "DISABLE";
        public const string Durability = "DURABILITY";
        public const string Enable = "ENABLE";
        public const string Encrypted = "ENCRYPTED";
        public const string Encryption = "ENCRYPTION";
        public const string EventRetentionMode = "EVENT_RETENTION_MODE";
        public const string Expand = "EXPAND";
        public const string Fast = "FAST";
        public const string FederatedServiceAccount = "FEDERATED_SERVICE_ACCOUNT";
        public const string Filegroup = "FILEGROUP";
        public const string FileStream = "FILESTREAM";
        public const string Force = "FORCE";
        public const string Get = "GET";
        public const string Hash = "HASH";
        public const string IdentityCache = "IDENTITY_CACHE";
        public const string IgnoreNonClusteredColumnStoreIndex = "IGNORE_NONCLUSTERED_COLUMNSTORE_INDEX";
        public const string Iif = "IIF";
        public const string Include = "INCLUDE";
        public const string Instead = "INSTEAD";
        /// <summary>
        /// KEEP and KEEPFIXED are separate constants. A prefix test against KEEP would also be true
        /// for KEEPFIXED, while exact equality keeps the two apart.
        /// </summary>
        public const string Keep = "KEEP";
        public const string KeepFixed = "KEEPFIXED";
        public const string Language = "LANGUAGE";
        public const string Lifetime = "LIFETIME";
        public const string Location = "LOCATION";
        public const string Log = "LOG";
        public const string Logon = "LOGON";
        public const string Loop = "LOOP";
        public const string Masked = "MASKED";
        /// <summary>
        /// Several values here start with MAX, and they differ in spelling. MAXDOP and MAXRECURSION
        /// have no underscore, while MAX_GRANT_PERCENT and MAX_DISPATCH_LATENCY do. Copy the exact
        /// SQL spelling into the value rather than deriving it from the member name.
        /// </summary>
        public const string Max = "MAX";
        public const string MaxDispatchLatency = "MAX_DISPATCH_LATENCY";
        public const string MaxDop = "MAXDOP";
        public const string MaxGrantPercent = "MAX_GRANT_PERCENT";
        public const string MaxRecursion = "MAXRECURSION";
        public const string MemoryPartitionMode = "MEMORY_PARTITION_MODE";
        public const string Merge = "MERGE";
        public const string Message = "MESSAGE";
        public const string MessageForwarding = "MESSAGE_FORWARDING";
        public const string Min = "MIN";
        public const string MinGrantPercent = "MIN_GRANT_PERCENT";
        public const string Mirror = "MIRROR";
        public const string MirrorAddress = "MIRROR_ADDRESS";
        public const string Modify = "MODIFY";
        public const string Move = "MOVE";
        public const string Name = "NAME";
        public const string Next = "NEXT";
        public const string NonTransactedAccess = "NON_TRANSACTED_ACCESS";
        public const string NoPerformanceSpool = "NO_PERFORMANCE_SPOOL";
        public const string Notification = "NOTIFICATION";
        public const string OldAccount = "OLD_ACCOUNT";
        public const string OldPassword = "OLD_PASSWORD";
        public const string Online = "ONLINE";
        public const string OpenJson = "OPENJSON";
        public const string Optimize = "OPTIMIZE";
        public const string Output = "OUTPUT";
        public const string Parameterization = "PARAMETERIZATION";
        /// <summary>
        /// Partition and Partitions are distinct values. Under exact comparison, text "PARTITIONS"
        /// matches only the plural constant, so code that checks one does not cover the other.
        /// </summary>
        public const string Partition = "PARTITION";
        public const string Partitions = "PARTITIONS";
        public const string Partner = "PARTNER";
        public const string Password = "PASSWORD";
        public const string Pause = "PAUSE";
        public const string Period = "PERIOD";
        public const string PoisonMessageHandling = "POISON_MESSAGE_HANDLING";
        public const string Predicate = "PREDICATE";
        public const string PrimaryRole = "PRIMARY_ROLE";
        public const string PropertyDescription = "PROPERTY_DESCRIPTION";
        public const string PropertyIntId = "PROPERTY_INT_ID";
        public const string PropertySetGuid = "PROPERTY_SET_GUID";
        public const string QueryStore = "QUERY_STORE";
        public const string QueryTraceOn = "QUERYTRACEON";
        /// <summary>
        /// RANGE, REBUILD and REORGANIZE are plain single words with no underscore. Their member
        /// names are the same word in Pascal case.
        /// </summary>
        public const string Range = "RANGE";
        public const string ReadWriteFilegroups = "READ_WRITE_FILEGROUPS";
        public const string Rebuild = "REBUILD";
        public const string Receive = "RECEIVE";
        public const string Recompile = "RECOMPILE";
        public const string Regenerate = "REGENERATE";
        public const string RemoteDataArchive = "REMOTE_DATA_ARCHIVE";
        public const string Reorganize = "REORGANIZE";
        public const string Replica = "REPLICA";
        public const string Resample = "RESAMPLE";
        public const string Resume = "RESUME";
        public const string Returns = "RETURNS";
        public const string Remove = "REMOVE";
        public const string Robust = "ROBUST";
        public const string Role = "ROLE";
        public const string Sample = "SAMPLE";
        public const string Search = "SEARCH";
        public const string SecondaryRole = "SECONDARY_ROLE";
        public const string Seconds = "SECONDS";
        public const string Secret = "SECRET";
        public const string Send = "SEND";
        public const string Server = "SERVER";
        public const string ServiceName = "SERVICE_NAME";
        /// <summary>
        /// The member name ShrinkDB differs in casing from its value SHRINKDB. Renaming the member
        /// leaves the value, and any comparison against it, unchanged.
        /// </summary>
        public const string ShrinkDB = "SHRINKDB";
        public const string Sparse = "SPARSE";
        public const string Split = "SPLIT";
        public const string Start = "START";
        public const string State = "STATE";
        public const string Stop = "STOP";
        public const string Symmetric = "SYMMETRIC";
        public const string SystemVersioning = "SYSTEM_VERSIONING";
        public const string SystemTime = "SYSTEM_TIME";
        public const string Timeout = "TIMEOUT";
        public const string Transfer = "TRANSFER";
        /// <summary>
        /// UNKNOWN is stored like any other word here. It is ordinary text to compare against, not
        /// a marker for a failed lookup.
        /// </summary>
        public const string Unknown = "UNKNOWN";
        public const string Using = "USING";
        public const string Validation = "VALIDATION";
        public const string Views = "VIEWS";
        public const string Windows = "WINDOWS";
        public const string Witness = "WITNESS";
        
        // DATE AND TIME ITEMS
        public const string Day = "DAY";
        /// <summary>
        /// Singular and plural date units each have their own constant, and the rest of the list
        /// continues that pairing. Day holds DAY and Days holds DAYS, so under exact comparison a
        /// check against Day does not match DAYS.
        /// </summary>
        public const string Days = "DAYS";
        public const string Week = "WEEK";
        public const string Weeks = "WEEKS";
        public const string Month = "MONTH";
        public const string Months = "MONTHS";
        /// <summary>
        /// Year and Years close the date and time group. The words this group uses for intervals
        /// are day, week, month and year, each in both singular and plural form.
        /// </summary>
        public const string Year = "YEAR";
        public const string Years = "YEARS";
        // INFINITE
        public const string Infinite = "INFINITE";
    }
}
