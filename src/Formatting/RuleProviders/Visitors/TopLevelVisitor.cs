/*
 * Hands each node of a parsed T-SQL syntax tree to the rule provider class chosen for that node's
 * type. ScriptDom drives the walk: when a fragment accepts this visitor, the Visit overloads for
 * the node's base types and for its own type run, and only then are its children visited.
 * Providers for an enclosing construct therefore run before providers for anything nested in it.
 * Every overload follows one pattern: check the cancellation token, build a new provider from the
 * alignment sets and layout options held here, and pass it the fragment. No provider instance
 * outlives the Visit call that created it.
 */
using System.Threading;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders.Visitors {
    /// <summary>
    /// Overrides only the Visit overloads for node types that get a provider. A type with no
    /// override here falls back to the base visitor's empty Visit for that exact type, but its
    /// base-type overloads still run, including the TSqlFragment overload further down, which every
    /// node reaches.
    /// </summary>
    class TopLevelVisitor : TSqlFragmentVisitor {
        /// <summary>
        /// Passed to every provider this visitor builds, so all providers in one walk receive the
        /// same AlignmentSets; the field is readonly and never replaced.
        /// </summary>
        readonly AlignmentSets _alignments;
        /// <summary>
        /// Checked at the start of each overload before any provider is built. With
        /// CancellationToken.None, or a token that is never cancelled, the checks never throw.
        /// </summary>
        readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Forwarded only to providers whose constructors take options. AlterSchemaRuleProvider,
        /// ObjectNameRuleProvider, LikePredicateRuleProvider and the other providers built from
        /// _alignments alone never receive these settings through this visitor.
        /// </summary>
        readonly LayoutOptions _options;

        /// <summary>
        /// Stores its three arguments as given and checks none of them; a null alignments or
        /// options value is not detected here and is passed on to each provider unchanged.
        /// </summary>
        public TopLevelVisitor(AlignmentSets alignments,
                               CancellationToken cancellationToken,
                               LayoutOptions options) {
            _alignments = alignments;
            _cancellationToken = cancellationToken;
            _options = options;
        }

        public override void Visit(AddSignatureStatement fragment) {
            // Throws OperationCanceledException once cancellation is requested. Nothing in this
            // class catches it, so the whole tree walk stops at this node and no later node gets a
            // provider call.
            _cancellationToken.ThrowIfCancellationRequested();
            // A new provider per node means no provider can carry instance state from one fragment
            // to the next; only the objects passed to its constructor are common to all of them.
            var provider = new AddSignatureRuleProvider(_alignments, _options);
            // The call happens while the node itself is being visited, before the base visitor
            // moves on to its children, so an enclosing statement's rules are requested before
            // those of anything inside it.
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER AUTHORIZATION has a provider of its own; no other overload here builds
        /// AlterAuthorizationRuleProvider.
        /// </summary>
        public override void Visit(AlterAuthorizationStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterAuthorizationRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Actions and the ALTER AVAILABILITY GROUP statement share one provider class. For an
        /// action nested in a statement, the provider runs first for the statement and then again,
        /// on the action alone, when the children are visited.
        /// </summary>
        public override void Visit(AlterAvailabilityGroupAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterAvailabilityGroupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statement half of the pair above; it runs before any action it contains.
        /// </summary>
        public override void Visit(AlterAvailabilityGroupStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterAvailabilityGroupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The six overloads from here through RemoteDataArchiveDatabaseOption all build
        /// AlterDatabaseOptionRuleProvider. Only the option types listed here are routed to it by
        /// this visitor; any other option node reaches only its base-type overloads.
        /// </summary>
        public override void Visit(AutoCreateStatisticsDatabaseOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// A change-tracking option can hold detail nodes. Each detail is visited after its option
        /// and makes a second, separate call to the same provider class with just that detail.
        /// </summary>
        public override void Visit(ChangeTrackingDatabaseOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Detail node inside a change-tracking option, for example one auto-cleanup or retention
        /// setting; it arrives after the option that lists it.
        /// </summary>
        public override void Visit(ChangeTrackingOptionDetail fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Same provider as the other database options; the fragment's own type is what tells the
        /// provider which option it received.
        /// </summary>
        public override void Visit(FileStreamDatabaseOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Query Store option routed with the other database options; any nested nodes it holds are
        /// visited after this call.
        /// </summary>
        public override void Visit(QueryStoreDatabaseOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Last of the six database option overloads that share AlterDatabaseOptionRuleProvider.
        /// </summary>
        public override void Visit(RemoteDataArchiveDatabaseOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The seven overloads from here through AlterDatabaseStatement share
        /// AlterDatabaseRuleProvider. Forms such as ADD FILEGROUP, ADD FILE and SET derive from
        /// AlterDatabaseStatement in ScriptDom, so each reaches this provider twice: once through
        /// the base overload and once through its own.
        /// </summary>
        public override void Visit(AlterDatabaseAddFileGroupStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// File declarations inside ADD FILE are children of this statement; their options reach
        /// CreateDatabaseRuleProvider later, after this statement's call.
        /// </summary>
        public override void Visit(AlterDatabaseAddFileStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// MODIFY FILE form; shares the provider with the other ALTER DATABASE forms.
        /// </summary>
        public override void Visit(AlterDatabaseModifyFileStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// MODIFY NAME form; shares the provider with the other ALTER DATABASE forms.
        /// </summary>
        public override void Visit(AlterDatabaseModifyNameStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER DATABASE SCOPED CONFIGURATION is routed to the same provider class as the ALTER
        /// DATABASE statements, although it is a separate statement type.
        /// </summary>
        public override void Visit(AlterDatabaseScopedConfigurationSetStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// SET form; each option it lists is a child node, so the database option overloads above
        /// run after this call.
        /// </summary>
        public override void Visit(AlterDatabaseSetStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload. It runs for every statement deriving from AlterDatabaseStatement in
        /// addition to that statement's own overload, so a change to this mapping also reaches
        /// ALTER DATABASE forms that have no overload of their own here.
        /// </summary>
        public override void Visit(AlterDatabaseStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterDatabaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER EXTERNAL DATA SOURCE has a provider of its own, built with options.
        /// </summary>
        public override void Visit(AlterExternalDataSourceStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterExternalDataSourceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Built without layout options. CREATE FULLTEXT CATALOG further down uses a different
        /// provider, also without options.
        /// </summary>
        public override void Visit(AlterFullTextCatalogStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterFullTextCatalogRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The seven overloads from here through SimpleAlterFullTextIndexAction share
        /// AlterFullTextIndexRuleProvider. The six action types sit inside the statement, so one
        /// ALTER FULLTEXT INDEX makes a call for the statement and then one for its action.
        /// </summary>
        public override void Visit(AddAlterFullTextIndexAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterFullTextIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER COLUMN action of a full-text index; arrives after its statement.
        /// </summary>
        public override void Visit(AlterColumnAlterFullTextIndexAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterFullTextIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statement overload for the action overloads around it; it runs before its action.
        /// </summary>
        public override void Visit(AlterFullTextIndexStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterFullTextIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// DROP action; same provider as the ADD action above.
        /// </summary>
        public override void Visit(DropAlterFullTextIndexAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterFullTextIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// SET SEARCH PROPERTY LIST action; same provider class.
        /// </summary>
        public override void Visit(SetSearchPropertyListAlterFullTextIndexAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterFullTextIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// SET STOPLIST action; same provider class.
        /// </summary>
        public override void Visit(SetStopListAlterFullTextIndexAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterFullTextIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Simple action such as ENABLE or DISABLE; same provider class.
        /// </summary>
        public override void Visit(SimpleAlterFullTextIndexAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterFullTextIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER RESOURCE GOVERNOR has a provider of its own.
        /// </summary>
        public override void Visit(AlterResourceGovernorStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterResourceGovernorRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Built from _alignments only, so layout options never reach AlterSchemaRuleProvider
        /// through this visitor.
        /// </summary>
        public override void Visit(AlterSchemaStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterSchemaRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The six overloads from here through AlterServerConfigurationStatement share
        /// AlterServerConfigurationRuleProvider. When this container option sits inside a buffer
        /// pool extension statement, it is visited after that statement, so the provider runs for
        /// the statement first.
        /// </summary>
        public override void Visit(AlterServerConfigurationBufferPoolExtensionContainerOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterServerConfigurationRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Buffer pool extension form; its container option, if any, comes after this call.
        /// </summary>
        public override void Visit(AlterServerConfigurationSetBufferPoolExtensionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterServerConfigurationRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Diagnostics log form; same provider class.
        /// </summary>
        public override void Visit(AlterServerConfigurationSetDiagnosticsLogStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterServerConfigurationRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Failover cluster property form; same provider class.
        /// </summary>
        public override void Visit(AlterServerConfigurationSetFailoverClusterPropertyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterServerConfigurationRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// HADR cluster form; same provider class.
        /// </summary>
        public override void Visit(AlterServerConfigurationSetHadrClusterStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterServerConfigurationRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// General ALTER SERVER CONFIGURATION overload, sharing the provider with the specific
        /// forms above.
        /// </summary>
        public override void Visit(AlterServerConfigurationStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterServerConfigurationRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The eight overloads from here through AlterTableStatement share AlterTableRuleProvider.
        /// This statement derives from AlterTableStatement in ScriptDom, so ALTER TABLE ... ADD
        /// reaches the provider through the base overload and through this one, both before any
        /// column or constraint inside it.
        /// </summary>
        public override void Visit(AlterTableAddTableElementStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER COLUMN form; the new data type is a child node and later reaches
        /// DataTypeRuleProvider.
        /// </summary>
        public override void Visit(AlterTableAlterColumnStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Change tracking modification form; same provider class.
        /// </summary>
        public override void Visit(AlterTableChangeTrackingModificationStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One element of a DROP list, such as a column or constraint. Each is visited after the
        /// DROP statement that lists it, so DROP COLUMN a, b makes one call for the statement and
        /// then one per element, three in all.
        /// </summary>
        public override void Visit(AlterTableDropTableElement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statement that holds the drop elements above; it runs before them.
        /// </summary>
        public override void Visit(AlterTableDropTableElementStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// REBUILD form; any index options it lists arrive later through IndexOptionRuleProvider.
        /// </summary>
        public override void Visit(AlterTableRebuildStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// SET form; same provider class as the other ALTER TABLE forms.
        /// </summary>
        public override void Visit(AlterTableSetStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload. It runs for every statement deriving from AlterTableStatement in addition
        /// to that statement's own overload, including forms with no overload of their own here, so
        /// a change here reaches every ALTER TABLE form.
        /// </summary>
        public override void Visit(AlterTableStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new AlterTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Certificate backups use their own provider, not the master key provider below.
        /// </summary>
        public override void Visit(BackupCertificateStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BackupCertificateRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Derives from BackupRestoreMasterKeyStatementBase, whose overload below builds the same
        /// provider class, so BACKUP MASTER KEY reaches BackupRestoreMasterKeyRuleProvider through
        /// both overloads.
        /// </summary>
        public override void Visit(BackupMasterKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BackupRestoreMasterKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload for the four master key backup and restore statements around it. It runs
        /// for each of them besides that statement's own overload, so removing a derived overload
        /// would still leave this one in effect.
        /// </summary>
        public override void Visit(BackupRestoreMasterKeyStatementBase fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BackupRestoreMasterKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Service master key backup; also reaches the base overload above.
        /// </summary>
        public override void Visit(BackupServiceMasterKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BackupRestoreMasterKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Master key restore; also reaches the base overload above.
        /// </summary>
        public override void Visit(RestoreMasterKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BackupRestoreMasterKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Service master key restore; also reaches the base overload above.
        /// </summary>
        public override void Visit(RestoreServiceMasterKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BackupRestoreMasterKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Database and log backups and their options share BackupRuleProvider. Each BackupOption
        /// is visited after its statement, so a backup with two WITH options makes three calls to
        /// this provider class.
        /// </summary>
        public override void Visit(BackupDatabaseStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BackupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One WITH option of a backup; arrives after its statement's call.
        /// </summary>
        public override void Visit(BackupOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BackupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Log backup; devices and files it names are children that later reach
        /// RestoreRuleProvider.
        /// </summary>
        public override void Visit(BackupTransactionLogStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BackupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// A batch is the stretch of script between GO separators; its provider runs before any
        /// statement inside the batch.
        /// </summary>
        public override void Visit(TSqlBatch fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BatchRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Atomic blocks are handed to a provider distinct from the one for plain BEGIN ... END
        /// below.
        /// </summary>
        public override void Visit(BeginEndAtomicBlockStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BeginEndAtomicRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statements inside the block are children, so they reach their own providers after this
        /// call.
        /// </summary>
        public override void Visit(BeginEndBlockStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BeginEndRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Arithmetic binary expressions and comparisons share one provider. Operands are visited
        /// afterwards, so a + b * c, which parses as a + (b * c), makes a call for the outer
        /// expression and then one for b * c.
        /// </summary>
        public override void Visit(BinaryExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BinaryExpressionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// x = 1 is a BooleanComparisonExpression, not a BinaryExpression, in ScriptDom, yet it is
        /// routed to the same provider class as arithmetic expressions.
        /// </summary>
        public override void Visit(BooleanComparisonExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BinaryExpressionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// UNION, EXCEPT and INTERSECT nodes. A UNION B UNION C parses as (A UNION B) UNION C, so
        /// the outer node's call comes first, then the inner one's, then each query's.
        /// </summary>
        public override void Visit(BinaryQueryExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BinaryQueryExpressionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The four overloads from here through ExistsPredicate share
        /// BooleanExpressionRuleProvider. For a AND b OR c, AND binds tighter, so the OR node is
        /// outermost and its call runs before the one for a AND b.
        /// </summary>
        public override void Visit(BooleanBinaryExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BooleanExpressionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Parenthesised boolean such as (a OR b); the inner expression reaches its own overload
        /// afterwards.
        /// </summary>
        public override void Visit(BooleanParenthesisExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BooleanExpressionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// BETWEEN and NOT BETWEEN nodes; routed with the other boolean expressions.
        /// </summary>
        public override void Visit(BooleanTernaryExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BooleanExpressionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// EXISTS is routed with the boolean expressions; its subquery is a child and later reaches
        /// the ScalarSubquery overload.
        /// </summary>
        public override void Visit(ExistsPredicate fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BooleanExpressionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Built without options; IS NULL and IS NOT NULL are the same node type, so both forms get
        /// this provider.
        /// </summary>
        public override void Visit(BooleanIsNullExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BooleanIsNullExpressionRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// BULK INSERT statements and their options share BulkInsertRuleProvider; each option
        /// arrives after its statement.
        /// </summary>
        public override void Visit(BulkInsertOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BulkInsertRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statement overload; the option overloads around it run for its children afterwards.
        /// </summary>
        public override void Visit(BulkInsertStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BulkInsertRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Derives from BulkInsertOption, so an ORDER option reaches BulkInsertRuleProvider through
        /// this overload and through the BulkInsertOption one above.
        /// </summary>
        public override void Visit(OrderBulkInsertOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new BulkInsertRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Both CASE forms share CaseRuleProvider: CASE WHEN condition THEN ... here and CASE
        /// expression WHEN value THEN ... below. A CASE nested in a THEN branch is visited after
        /// its outer CASE.
        /// </summary>
        public override void Visit(SearchedCaseExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Simple CASE form; same provider class as the searched form.
        /// </summary>
        public override void Visit(SimpleCaseExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CAST and TRY_CAST are distinct node types sharing one provider; CONVERT goes to
        /// FunctionCallRuleProvider further down.
        /// </summary>
        public override void Visit(CastCall fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CastRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// TRY_CAST form; same provider class as CAST.
        /// </summary>
        public override void Visit(TryCastCall fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CastRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Each column of a CREATE TABLE or a table variable is visited after the table node, so
        /// the table's provider runs before this one for every column.
        /// </summary>
        public override void Visit(ColumnDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ColumnDefinitionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Encryption clause of a column; it is a child of the column definition and arrives after
        /// it.
        /// </summary>
        public override void Visit(ColumnEncryptionDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ColumnEncryptionDefinitionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One parameter of a column's encryption clause; same provider class as the clause.
        /// </summary>
        public override void Visit(ColumnEncryptionDefinitionParameter fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ColumnEncryptionDefinitionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The nine overloads from here through WhereClause share CommonClauseRuleProvider.
        /// ExpressionWithSortOrder is one ORDER BY item, so ORDER BY a DESC, b makes a call for the
        /// clause and then one per item, three in all.
        /// </summary>
        public override void Visit(ExpressionWithSortOrder fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CommonClauseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base type of the FOR clause kinds, so through base-type dispatch this overload covers
        /// each of them.
        /// </summary>
        public override void Visit(ForClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CommonClauseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The FROM clause is visited before its table references and joins, so this call runs
        /// before JoinRuleProvider and TableReferenceRuleProvider for the same query.
        /// </summary>
        public override void Visit(FromClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CommonClauseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// GROUP BY clause; its grouping items are children visited afterwards.
        /// </summary>
        public override void Visit(GroupByClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CommonClauseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// HAVING clause; its condition later reaches the boolean expression overloads.
        /// </summary>
        public override void Visit(HavingClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CommonClauseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ORDER BY clause; each item reaches the ExpressionWithSortOrder overload above.
        /// </summary>
        public override void Visit(OrderByClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CommonClauseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OUTPUT clause of a data modification statement.
        /// </summary>
        public override void Visit(OutputClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CommonClauseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OUTPUT ... INTO form; same provider class as plain OUTPUT.
        /// </summary>
        public override void Visit(OutputIntoClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CommonClauseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// WHERE clause; its condition later reaches the boolean expression overloads.
        /// </summary>
        public override void Visit(WhereClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CommonClauseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The six overloads from here through UniqueConstraintDefinition share
        /// ConstraintRuleProvider. CHECK, DEFAULT, FOREIGN KEY and UNIQUE definitions derive from
        /// ConstraintDefinition, so each also reaches the base overload below.
        /// </summary>
        public override void Visit(CheckConstraintDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ConstraintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload; it runs for every constraint definition, including any kind without an
        /// overload of its own here, in addition to that kind's own overload.
        /// </summary>
        public override void Visit(ConstraintDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ConstraintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// DEFAULT constraint; also reaches the base overload above.
        /// </summary>
        public override void Visit(DefaultConstraintDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ConstraintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// An option of a DROP CONSTRAINT rather than a definition, yet routed to the same provider
        /// class.
        /// </summary>
        public override void Visit(DropClusteredConstraintStateOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ConstraintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// FOREIGN KEY constraint; also reaches the base overload above.
        /// </summary>
        public override void Visit(ForeignKeyConstraintDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ConstraintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// UNIQUE and PRIMARY KEY constraint node; also reaches the base overload above.
        /// </summary>
        public override void Visit(UniqueConstraintDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ConstraintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base of CREATE and ALTER APPLICATION ROLE, so one overload covers both statement forms.
        /// </summary>
        public override void Visit(ApplicationRoleStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterApplicationRoleRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE and ALTER ASSEMBLY and each assembly option share one provider; options arrive
        /// after their statement.
        /// </summary>
        public override void Visit(AlterAssemblyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterAssemblyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One assembly option; arrives after its statement's call.
        /// </summary>
        public override void Visit(AssemblyOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterAssemblyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE ASSEMBLY form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreateAssemblyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterAssemblyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE ASYMMETRIC KEY share one provider.
        /// </summary>
        public override void Visit(AlterAsymmetricKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterAsymmetricKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; any key source it holds is a child visited afterwards.
        /// </summary>
        public override void Visit(CreateAsymmetricKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterAsymmetricKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Each ADD or DROP part of an audit specification is visited after its statement and
        /// reaches this provider on its own.
        /// </summary>
        public override void Visit(AuditSpecificationPart fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterAuditSpecificationRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base type of the audit specification statements, so one overload covers every statement
        /// deriving from it.
        /// </summary>
        public override void Visit(AuditSpecificationStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterAuditSpecificationRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One parameter of a broker priority; arrives after its statement.
        /// </summary>
        public override void Visit(BrokerPriorityParameter fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterBrokerPriorityRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base of CREATE and ALTER BROKER PRIORITY, so both forms reach this provider through one
        /// overload.
        /// </summary>
        public override void Visit(BrokerPriorityStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterBrokerPriorityRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE CERTIFICATE share one provider.
        /// </summary>
        public override void Visit(AlterCertificateStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterCertificateRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; a file source it holds reaches the overload below afterwards.
        /// </summary>
        public override void Visit(CreateCertificateStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterCertificateRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Routed to the certificate provider wherever this node appears in the tree, because the
        /// visitor looks only at the node's type and never at its parent.
        /// </summary>
        public override void Visit(FileEncryptionSource fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterCertificateRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The four overloads from here through CreateColumnEncryptionKeyStatement share
        /// CreateAlterColumnEncryptionKeyRuleProvider.
        /// </summary>
        public override void Visit(AlterColumnEncryptionKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterColumnEncryptionKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One key value of a column encryption key; arrives after its statement.
        /// </summary>
        public override void Visit(ColumnEncryptionKeyValue fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterColumnEncryptionKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One parameter of a key value; arrives after the value that holds it.
        /// </summary>
        public override void Visit(ColumnEncryptionKeyValueParameter fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterColumnEncryptionKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreateColumnEncryptionKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterColumnEncryptionKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE CREDENTIAL share one provider.
        /// </summary>
        public override void Visit(AlterCredentialStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterCredentialRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreateCredentialStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterCredentialRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE CRYPTOGRAPHIC PROVIDER share one provider.
        /// </summary>
        public override void Visit(AlterCryptographicProviderStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterCryptographicProviderRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreateCryptographicProviderStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterCryptographicProviderRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The ALTER and CREATE forms derive from DatabaseEncryptionKeyStatement, whose overload
        /// below builds the same provider class, so each statement reaches it through two
        /// overloads.
        /// </summary>
        public override void Visit(AlterDatabaseEncryptionKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterDatabaseEncryptionKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; also reaches the base overload below.
        /// </summary>
        public override void Visit(CreateDatabaseEncryptionKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterDatabaseEncryptionKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload for the two database encryption key statements above.
        /// </summary>
        public override void Visit(DatabaseEncryptionKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterDatabaseEncryptionKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base of CREATE and ALTER ENDPOINT; protocol and payload options are children that reach
        /// the two overloads below afterwards.
        /// </summary>
        public override void Visit(AlterCreateEndpointStatementBase fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterEndpointRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Protocol option of an endpoint; same provider class as the statement.
        /// </summary>
        public override void Visit(EndpointProtocolOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterEndpointRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Payload option of an endpoint; same provider class as the statement.
        /// </summary>
        public override void Visit(PayloadOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterEndpointRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The six overloads from here through TargetDeclaration share
        /// CreateAlterEventSessionRuleProvider: the statement, its events, their SET parameters,
        /// its targets and its session options.
        /// </summary>
        public override void Visit(AlterEventSessionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterEventSessionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One ADD EVENT entry; arrives after its session statement.
        /// </summary>
        public override void Visit(EventDeclaration fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterEventSessionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// SET parameter of an event or target declaration; arrives after the declaration that
        /// holds it.
        /// </summary>
        public override void Visit(EventDeclarationSetParameter fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterEventSessionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base of the event session statements, so one overload covers every session statement
        /// deriving from it.
        /// </summary>
        public override void Visit(EventSessionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterEventSessionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One session option from WITH; arrives after its statement.
        /// </summary>
        public override void Visit(SessionOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterEventSessionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One ADD TARGET entry; arrives after its session statement.
        /// </summary>
        public override void Visit(TargetDeclaration fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterEventSessionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE FULLTEXT STOPLIST share a provider built without options.
        /// </summary>
        public override void Visit(AlterFullTextStopListStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterFullTextStoplistRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER, also without options.
        /// </summary>
        public override void Visit(CreateFullTextStopListStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterFullTextStoplistRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The five overloads from here through SelectFunctionReturnType share
        /// CreateAlterFunctionRuleProvider. The TABLE return type of a multi-statement function
        /// goes to CreateTableRuleProvider instead, through TableValuedFunctionReturnType.
        /// </summary>
        public override void Visit(AlterFunctionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterFunctionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE AGGREGATE is routed with the function statements.
        /// </summary>
        public override void Visit(CreateAggregateStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterFunctionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE FUNCTION form; its body statements reach their own providers afterwards.
        /// </summary>
        public override void Visit(CreateFunctionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterFunctionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE OR ALTER FUNCTION form; same provider class.
        /// </summary>
        public override void Visit(CreateOrAlterFunctionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterFunctionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// RETURNS TABLE of an inline function, whose SELECT is a child visited afterwards.
        /// </summary>
        public override void Visit(SelectFunctionReturnType fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterFunctionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The five overloads from here through IndexDefinition share CreateAlterIndexRuleProvider.
        /// </summary>
        public override void Visit(AlterIndexStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Columnstore index creation; same provider class.
        /// </summary>
        public override void Visit(CreateColumnStoreIndexStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Row store CREATE INDEX; its WITH options later reach IndexOptionRuleProvider.
        /// </summary>
        public override void Visit(CreateIndexStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// XML index creation; same provider class.
        /// </summary>
        public override void Visit(CreateXmlIndexStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// An inline index declared inside a table definition; the table's provider has already run
        /// by the time this call is made.
        /// </summary>
        public override void Visit(IndexDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The six overloads from here through WindowsCreateLoginSource share
        /// CreateAlterLoginRuleProvider.
        /// </summary>
        public override void Visit(AlterLoginAddDropCredentialStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterLoginRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER LOGIN with options; each option later reaches the principal option overloads.
        /// </summary>
        public override void Visit(AlterLoginOptionsStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterLoginRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER LOGIN overload, sharing the provider with the specific ALTER forms above.
        /// </summary>
        public override void Visit(AlterLoginStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterLoginRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE LOGIN; its password or Windows source is a child visited afterwards.
        /// </summary>
        public override void Visit(CreateLoginStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterLoginRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// WITH PASSWORD source of CREATE LOGIN.
        /// </summary>
        public override void Visit(PasswordCreateLoginSource fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterLoginRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// FROM WINDOWS source of CREATE LOGIN.
        /// </summary>
        public override void Visit(WindowsCreateLoginSource fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterLoginRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER SERVICE MASTER KEY shares a provider with the master key statements below.
        /// </summary>
        public override void Visit(AlterServiceMasterKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterMasterKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base type of the database master key statements, so one overload covers every statement
        /// deriving from it.
        /// </summary>
        public override void Visit(MasterKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterMasterKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Derives from MessageTypeStatementBase, whose overload below builds the same provider
        /// class, so CREATE MESSAGE TYPE reaches it through both overloads.
        /// </summary>
        public override void Visit(CreateMessageTypeStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterMessageTypeRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload; it runs for each message type statement deriving from it, in addition to
        /// that statement's own overload.
        /// </summary>
        public override void Visit(MessageTypeStatementBase fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterMessageTypeRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE PARTITION FUNCTION share one provider.
        /// </summary>
        public override void Visit(AlterPartitionFunctionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterPartitionFunctionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreatePartitionFunctionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterPartitionFunctionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE PARTITION SCHEME share one provider.
        /// </summary>
        public override void Visit(AlterPartitionSchemeStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterPartitionSchemeRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreatePartitionSchemeStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterPartitionSchemeRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The three procedure definition forms share CreateAlterProcedureRuleProvider; body
        /// statements reach their own providers afterwards.
        /// </summary>
        public override void Visit(AlterProcedureStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterProcedureRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE OR ALTER PROCEDURE form; same provider class.
        /// </summary>
        public override void Visit(CreateOrAlterProcedureStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterProcedureRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE PROCEDURE form; same provider class.
        /// </summary>
        public override void Visit(CreateProcedureStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterProcedureRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE QUEUE share one provider; each queue option is a child visited
        /// afterwards.
        /// </summary>
        public override void Visit(AlterQueueStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterQueueRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreateQueueStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterQueueRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One queue option; arrives after its statement.
        /// </summary>
        public override void Visit(QueueOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterQueueRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Derives from RemoteServiceBindingStatementBase, whose overload below builds the same
        /// provider class, so this statement reaches it through both overloads.
        /// </summary>
        public override void Visit(CreateRemoteServiceBindingStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterRemoteServiceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One binding option; arrives after its statement.
        /// </summary>
        public override void Visit(RemoteServiceBindingOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterRemoteServiceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload for the remote service binding statements.
        /// </summary>
        public override void Visit(RemoteServiceBindingStatementBase fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterRemoteServiceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One resource pool parameter; arrives after its statement.
        /// </summary>
        public override void Visit(ResourcePoolParameter fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterResourcePoolRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statement overload for resource pools; their parameters come after it.
        /// </summary>
        public override void Visit(ResourcePoolStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterResourcePoolRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE ROLE share one provider.
        /// </summary>
        public override void Visit(AlterRoleStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterRoleRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreateRoleStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterRoleRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The three overloads from here through RouteOption share CreateAlterRouteRuleProvider.
        /// </summary>
        public override void Visit(AlterRouteStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterRouteRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; each route option is visited afterwards.
        /// </summary>
        public override void Visit(CreateRouteStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterRouteRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One route option; arrives after its statement.
        /// </summary>
        public override void Visit(RouteOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterRouteRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The three overloads from here through CreateSearchPropertyListStatement share one
        /// provider; the ADD action arrives after its ALTER statement.
        /// </summary>
        public override void Visit(AddSearchPropertyListAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSearchPropertyListRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER form; its action comes after this call.
        /// </summary>
        public override void Visit(AlterSearchPropertyListStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSearchPropertyListRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class.
        /// </summary>
        public override void Visit(CreateSearchPropertyListStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSearchPropertyListRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The three overloads from here through SecurityPredicateAction share
        /// CreateAlterSecurityPolicyRuleProvider.
        /// </summary>
        public override void Visit(SecurityPolicyOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSecurityPolicyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base of the security policy statements; options and predicate actions come after it.
        /// </summary>
        public override void Visit(SecurityPolicyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSecurityPolicyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One ADD, ALTER or DROP predicate action; arrives after its statement.
        /// </summary>
        public override void Visit(SecurityPredicateAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSecurityPolicyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The AS data type option of a sequence; the type itself later reaches
        /// DataTypeRuleProvider.
        /// </summary>
        public override void Visit(DataTypeSequenceOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSequenceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base of the sequence statements, so one overload covers every sequence statement
        /// deriving from it.
        /// </summary>
        public override void Visit(SequenceStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSequenceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The four overloads from here through CreateServerAuditStatement share
        /// CreateAlterServerAuditRuleProvider.
        /// </summary>
        public override void Visit(AlterServerAuditStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterServerAuditRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One audit option; arrives after its statement.
        /// </summary>
        public override void Visit(AuditOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterServerAuditRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One option of the audit target; arrives after the statement.
        /// </summary>
        public override void Visit(AuditTargetOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterServerAuditRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreateServerAuditStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterServerAuditRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE SERVER ROLE share a provider distinct from the database role one above.
        /// </summary>
        public override void Visit(AlterServerRoleStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterServerRoleRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreateServerRoleStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterServerRoleRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE SERVICE share one provider.
        /// </summary>
        public override void Visit(AlterServiceStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterServiceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreateServiceStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterServiceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The six overloads from here through SymmetricKeyStatement share
        /// CreateAlterSymmetricKeyRuleProvider, including OPEN SYMMETRIC KEY. The CREATE and ALTER
        /// forms derive from SymmetricKeyStatement, so they reach it through two overloads.
        /// </summary>
        public override void Visit(AlterSymmetricKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSymmetricKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; its key options and encryption mechanisms are children visited afterwards.
        /// </summary>
        public override void Visit(CreateSymmetricKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSymmetricKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One ENCRYPTION BY or DECRYPTION BY mechanism; routed here wherever it appears.
        /// </summary>
        public override void Visit(CryptoMechanism fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSymmetricKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One key option; arrives after its statement.
        /// </summary>
        public override void Visit(KeyOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSymmetricKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OPEN SYMMETRIC KEY; its decryption mechanism reaches the CryptoMechanism overload
        /// afterwards.
        /// </summary>
        public override void Visit(OpenSymmetricKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSymmetricKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload for the CREATE and ALTER forms.
        /// </summary>
        public override void Visit(SymmetricKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSymmetricKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base of the trigger definition statements, so one overload covers every trigger form
        /// deriving from it.
        /// </summary>
        public override void Visit(TriggerStatementBody fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterTriggerRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE USER share one provider; user options later reach the principal option
        /// overloads.
        /// </summary>
        public override void Visit(AlterUserStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterUserRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class as ALTER.
        /// </summary>
        public override void Visit(CreateUserStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterUserRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The three view definition forms share CreateAlterViewRuleProvider; the view's SELECT is
        /// a child visited afterwards.
        /// </summary>
        public override void Visit(AlterViewStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterViewRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE OR ALTER VIEW form; same provider class.
        /// </summary>
        public override void Visit(CreateOrAlterViewStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterViewRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE VIEW form; same provider class.
        /// </summary>
        public override void Visit(CreateViewStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterViewRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One workload group parameter; arrives after its statement.
        /// </summary>
        public override void Visit(WorkloadGroupParameter fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterWorkloadGroupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statement overload for workload groups; their parameters come after it.
        /// </summary>
        public override void Visit(WorkloadGroupStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterWorkloadGroupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ALTER and CREATE XML SCHEMA COLLECTION share a provider built without options.
        /// </summary>
        public override void Visit(AlterXmlSchemaCollectionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterXmlSchemaCollectionRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE form; same provider class, also without options.
        /// </summary>
        public override void Visit(CreateXmlSchemaCollectionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterXmlSchemaCollectionRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The five overloads from here through SecondaryRoleReplicaOption share
        /// CreateAvailabilityGroupRuleProvider. Each replica is visited after its statement and
        /// each replica option after its replica, so a group with two replicas makes at least three
        /// calls.
        /// </summary>
        public override void Visit(AvailabilityReplica fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAvailabilityGroupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One replica option; arrives after the replica that holds it.
        /// </summary>
        public override void Visit(AvailabilityReplicaOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAvailabilityGroupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statement overload; replicas and their options follow it.
        /// </summary>
        public override void Visit(CreateAvailabilityGroupStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAvailabilityGroupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// PRIMARY_ROLE option of a replica.
        /// </summary>
        public override void Visit(PrimaryRoleReplicaOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAvailabilityGroupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// SECONDARY_ROLE option of a replica.
        /// </summary>
        public override void Visit(SecondaryRoleReplicaOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAvailabilityGroupRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One parameter of a column master key; arrives after its statement.
        /// </summary>
        public override void Visit(ColumnMasterKeyParameter fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateColumnMasterKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE COLUMN MASTER KEY; its parameters come after it.
        /// </summary>
        public override void Visit(CreateColumnMasterKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateColumnMasterKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OPEN MASTER KEY is routed to the column master key provider, not to
        /// CreateAlterMasterKeyRuleProvider above.
        /// </summary>
        public override void Visit(OpenMasterKeyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateColumnMasterKeyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE CONTRACT has a provider of its own.
        /// </summary>
        public override void Visit(CreateContractStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateContractRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE DATABASE; its file declarations and their options are children visited
        /// afterwards.
        /// </summary>
        public override void Visit(CreateDatabaseStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateDatabaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The same option nodes sit under ALTER DATABASE ADD FILE, and there too they reach this
        /// provider, after AlterDatabaseRuleProvider has run for the statement.
        /// </summary>
        public override void Visit(FileDeclarationOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateDatabaseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Built without options, like ALTER FULLTEXT CATALOG above, though the two use different
        /// providers.
        /// </summary>
        public override void Visit(CreateFullTextCatalogStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateFullTextCatalogRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE FULLTEXT INDEX; its catalog and filegroup node is a child visited afterwards.
        /// </summary>
        public override void Visit(CreateFullTextIndexStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateFullTextIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Catalog and filegroup part of CREATE FULLTEXT INDEX; same provider class.
        /// </summary>
        public override void Visit(FullTextCatalogAndFileGroup fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateFullTextIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE RULE is built without options.
        /// </summary>
        public override void Visit(CreateRuleStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateRuleRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statements nested in CREATE SCHEMA are children, so they reach their own providers after
        /// this call.
        /// </summary>
        public override void Visit(CreateSchemaStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateSchemaRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The five overloads from here through GridsSpatialIndexOption share
        /// CreateAlterSpatialIndexRuleProvider. BOUNDING_BOX = (0, 0, 500, 200) makes one call for
        /// the option, then one for each of its four parameters.
        /// </summary>
        public override void Visit(BoundingBoxParameter fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSpatialIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// BOUNDING_BOX option; its parameters come after it.
        /// </summary>
        public override void Visit(BoundingBoxSpatialIndexOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSpatialIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE SPATIAL INDEX; its options come after it.
        /// </summary>
        public override void Visit(CreateSpatialIndexStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSpatialIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One LEVEL_n grid setting; arrives after its GRIDS option.
        /// </summary>
        public override void Visit(GridParameter fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSpatialIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// GRIDS option; its grid parameters come after it.
        /// </summary>
        public override void Visit(GridsSpatialIndexOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateAlterSpatialIndexRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE SYNONYM is built without options; the two names it holds later reach
        /// ObjectNameRuleProvider.
        /// </summary>
        public override void Visit(CreateSynonymStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateSynonymRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The four overloads from here through TableValuedFunctionReturnType share
        /// CreateTableRuleProvider, covering tables, table types, system versioning options and the
        /// TABLE return type of multi-statement functions.
        /// </summary>
        public override void Visit(CreateTableStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CREATE TYPE ... AS TABLE; its columns later reach ColumnDefinitionRuleProvider.
        /// </summary>
        public override void Visit(CreateTypeTableStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// SYSTEM_VERSIONING option of a table; same provider class as the table.
        /// </summary>
        public override void Visit(SystemVersioningTableOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        public override void Visit(TableValuedFunctionReturnType fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The four overloads from here through UpdateStatisticsStatement share
        /// CreateUpdateStatisticsRuleProvider.
        /// </summary>
        public override void Visit(CreateStatisticsStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateUpdateStatisticsRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// A RESAMPLE option is a StatisticsOption too, so it also reaches the overload below.
        /// </summary>
        public override void Visit(ResampleStatisticsOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateUpdateStatisticsRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload for statistics options; it runs for each one in addition to that option's
        /// own overload.
        /// </summary>
        public override void Visit(StatisticsOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateUpdateStatisticsRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// UPDATE STATISTICS; its options come after it.
        /// </summary>
        public override void Visit(UpdateStatisticsStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CreateUpdateStatisticsRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Each CTE in a WITH list is visited after the WITH node, so the statement-level provider
        /// runs before this one for every CTE.
        /// </summary>
        public override void Visit(CommonTableExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CteRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// DECLARE ... CURSOR; its cursor definition later reaches SetStatementRuleProvider.
        /// </summary>
        public override void Visit(DeclareCursorStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CursorRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// FOR UPDATE OF clause of a cursor; same provider class as the declaration.
        /// </summary>
        public override void Visit(UpdateForClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new CursorRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Built-in types such as varchar(50) or decimal(10, 2); reached wherever a type appears,
        /// in columns, parameters, variables or casts.
        /// </summary>
        public override void Visit(SqlDataTypeReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DataTypeRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }
        /// <summary>
        /// xml data types, including a typed form naming a schema collection.
        /// </summary>
        public override void Visit(XmlDataTypeReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DataTypeRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// DBCC statements have a provider of their own.
        /// </summary>
        public override void Visit(DbccStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DbccRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        public override void Visit(DeclareVariableElement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DeclareRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statement overload; its elements come after it.
        /// </summary>
        public override void Visit(DeclareVariableStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DeclareRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Table variables use their own provider; their columns later reach
        /// ColumnDefinitionRuleProvider.
        /// </summary>
        public override void Visit(DeclareTableVariableStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DeclareTableVariableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The DELETE specification is routed here, not the DeleteStatement around it, which
        /// reaches only base-type overloads such as StatementWithCtesAndXmlNamespaces.
        /// </summary>
        public override void Visit(DeleteSpecification fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DeleteRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// DENY has a provider of its own.
        /// </summary>
        public override void Visit(DenyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DenyRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// A VALUES table constructor used as a table. Both derived table kinds derive from
        /// TableReferenceWithAliasAndColumns, so TableReferenceRuleProvider also runs for them
        /// through the base overloads further down.
        /// </summary>
        public override void Visit(InlineDerivedTable fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DerivedTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// A subquery used in FROM; its query is visited afterwards and reaches
        /// SelectStatementRuleProvider.
        /// </summary>
        public override void Visit(QueryDerivedTable fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DerivedTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The eight overloads from here through DropTriggerStatement share
        /// DropStatementRuleProvider.
        /// </summary>
        public override void Visit(DropAssemblyStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DropStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// DROP DATABASE; same provider class.
        /// </summary>
        public override void Visit(DropDatabaseStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DropStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// DROP EVENT NOTIFICATION; same provider class.
        /// </summary>
        public override void Visit(DropEventNotificationStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DropStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One index in a DROP INDEX list; DROP INDEX i ON a, j ON b makes one call for the
        /// statement, then two clause calls.
        /// </summary>
        public override void Visit(DropIndexClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DropStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Statement overload; its clauses come after it.
        /// </summary>
        public override void Visit(DropIndexStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DropStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base of the DROP statements that name a list of objects, such as tables, views and
        /// procedures, so one overload covers each of them.
        /// </summary>
        public override void Visit(DropObjectsStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DropStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// DROP SIGNATURE; same provider class.
        /// </summary>
        public override void Visit(DropSignatureStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DropStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// DROP TRIGGER; same provider class.
        /// </summary>
        public override void Visit(DropTriggerStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new DropStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        public override void Visit(ExecutableStringList fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// EXECUTE AS statement; same provider class.
        /// </summary>
        public override void Visit(ExecuteAsStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// EXECUTE AS context inside a definition or call.
        /// </summary>
        public override void Visit(ExecuteContext fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// INSERT ... EXEC source; same provider class.
        /// </summary>
        public override void Visit(ExecuteInsertSource fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base of the WITH options of EXEC, so it runs for each of them.
        /// </summary>
        public override void Visit(ExecuteOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One argument of a call; arrives after the specification that holds it.
        /// </summary>
        public override void Visit(ExecuteParameter fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The call inside an EXEC statement; its arguments come after it.
        /// </summary>
        public override void Visit(ExecuteSpecification fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Outermost node of an EXEC statement; its specification comes after it.
        /// </summary>
        public override void Visit(ExecuteStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One result set inside WITH RESULT SETS.
        /// </summary>
        public override void Visit(InlineResultSetDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One column of a result set definition.
        /// </summary>
        public override void Visit(ResultColumnDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// WITH RESULT SETS; it also reaches the ExecuteOption overload above.
        /// </summary>
        public override void Visit(ResultSetsExecuteOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ExecRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// FETCH has a provider of its own.
        /// </summary>
        public override void Visit(FetchCursorStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new FetchRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Every node in the tree derives from TSqlFragment, so this overload runs for every
        /// visited node, including those that also match a more specific overload here.
        /// FragmentRuleProvider is therefore built once per node, and this check is the only
        /// cancellation check for nodes with no other overload.
        /// </summary>
        public override void Visit(TSqlFragment fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new FragmentRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload for full-text catalog options; it runs for each option besides that
        /// option's own overload.
        /// </summary>
        public override void Visit(FullTextCatalogOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new FullTextCatalogOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ON or OFF catalog option; it also reaches the base overload above.
        /// </summary>
        public override void Visit(OnOffFullTextCatalogOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new FullTextCatalogOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CONTAINSTABLE and FREETEXTTABLE references have a provider of their own.
        /// </summary>
        public override void Visit(FullTextTableReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new FullTextTableReferenceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The five overloads from here through SchemaObjectFunctionTableReference share
        /// FunctionCallRuleProvider, so COALESCE(a, b, c), CONVERT, ordinary calls, RAISERROR and
        /// table-valued functions in FROM are all handled as calls.
        /// </summary>
        public override void Visit(CoalesceExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new FunctionCallRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CONVERT is routed with function calls, unlike CAST above.
        /// </summary>
        public override void Visit(ConvertCall fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new FunctionCallRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Ordinary function call; each argument is visited afterwards.
        /// </summary>
        public override void Visit(FunctionCall fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new FunctionCallRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// RAISERROR is a statement in ScriptDom, yet it is routed with function calls.
        /// </summary>
        public override void Visit(RaiseErrorStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new FunctionCallRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// A table-valued function in FROM; same provider class.
        /// </summary>
        public override void Visit(SchemaObjectFunctionTableReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new FunctionCallRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// GRANT has a provider of its own.
        /// </summary>
        public override void Visit(GrantStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new GrantRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// IDENTITY seed and increment of a column; arrives after the column definition.
        /// </summary>
        public override void Visit(IdentityOptions fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new IdentityOptionsRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ELSE IF chains nest an IfStatement in the else branch, so each IF in a chain of three
        /// gets its own call, outermost first.
        /// </summary>
        public override void Visit(IfStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new IfStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// IIF has a provider of its own.
        /// </summary>
        public override void Visit(IIfCall fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new IifCallRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The four overloads from here through OnlineIndexOption share IndexOptionRuleProvider.
        /// This base overload runs for each index option, including kinds without an overload of
        /// their own.
        /// </summary>
        public override void Visit(IndexOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new IndexOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One WAIT_AT_LOW_PRIORITY part; same provider class.
        /// </summary>
        public override void Visit(LowPriorityLockWaitOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new IndexOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Low priority wait under ONLINE = ON; same provider class.
        /// </summary>
        public override void Visit(OnlineIndexLowPriorityLockWaitOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new IndexOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ONLINE option of an index operation.
        /// </summary>
        public override void Visit(OnlineIndexOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new IndexOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// x IN (1, 2, 3) and x IN (subquery) are the same node type; a subquery is visited
        /// afterwards.
        /// </summary>
        public override void Visit(InPredicate fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new InPredicateRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The INSERT specification, not the InsertStatement around it, is routed here.
        /// </summary>
        public override void Visit(InsertSpecification fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new InsertStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// JOIN ... ON. a JOIN b ON p JOIN c ON q parses as (a JOIN b) JOIN c, so the outer join's
        /// call runs first.
        /// </summary>
        public override void Visit(QualifiedJoin fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new JoinRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CROSS JOIN and APPLY forms; same provider class as ON joins.
        /// </summary>
        public override void Visit(UnqualifiedJoin fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new JoinRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// LIKE is built without options.
        /// </summary>
        public override void Visit(LikePredicate fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new LikePredicateRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The three merge overloads share MergeRuleProvider; actions arrive after their
        /// specification.
        /// </summary>
        public override void Visit(InsertMergeAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new MergeRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The MERGE specification, not the MergeStatement around it, is routed here.
        /// </summary>
        public override void Visit(MergeSpecification fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new MergeRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// UPDATE action of a MERGE; its SET clauses later reach UpdateStatementRuleProvider.
        /// </summary>
        public override void Visit(UpdateMergeAction fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new MergeRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Every multi-part name such as dbo.t or db.dbo.t, wherever it occurs, reaches this
        /// provider, which is built without options.
        /// </summary>
        public override void Visit(SchemaObjectName fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ObjectNameRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OPENDATASOURCE has a provider of its own.
        /// </summary>
        public override void Visit(AdHocDataSource fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OpenDataSourceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The OPENJSON reference and each column in its WITH schema share OpenJsonRuleProvider.
        /// </summary>
        public override void Visit(OpenJsonTableReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OpenJsonRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// One column of an OPENJSON WITH schema; arrives after the reference.
        /// </summary>
        public override void Visit(SchemaDeclarationItem fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OpenJsonRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OPENQUERY has a provider of its own.
        /// </summary>
        public override void Visit(OpenQueryTableReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OpenQueryRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OPENROWSET(BULK ...) shares OpenRowSetRuleProvider with the provider form below.
        /// </summary>
        public override void Visit(BulkOpenRowset fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OpenRowSetRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OPENROWSET with a provider name; same provider class as the BULK form.
        /// </summary>
        public override void Visit(OpenRowsetTableReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OpenRowSetRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OPENXML has a provider of its own.
        /// </summary>
        public override void Visit(OpenXmlTableReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OpenXmlRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The five overloads from here through UseHintList share OptimizerHintRuleProvider.
        /// INDEX(...) here is a table hint, unlike the other four, which are query hints.
        /// </summary>
        public override void Visit(IndexTableHint fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OptimizerHintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OPTIMIZE FOR hint; it also reaches the OptimizerHint overload below.
        /// </summary>
        public override void Visit(OptimizeForOptimizerHint fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OptimizerHintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload for query hints; it runs for each hint besides that hint's own overload.
        /// </summary>
        public override void Visit(OptimizerHint fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OptimizerHintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// TABLE HINT query hint; it also reaches the base overload above.
        /// </summary>
        public override void Visit(TableHintsOptimizerHint fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OptimizerHintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// USE HINT list; it also reaches the base overload above.
        /// </summary>
        public override void Visit(UseHintList fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OptimizerHintRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// OVER clause of a window function; arrives after the call it belongs to.
        /// </summary>
        public override void Visit(OverClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new OverClauseRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// A parenthesised scalar expression; the inner expression is visited afterwards.
        /// </summary>
        public override void Visit(ParenthesisExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ParenthesisExpressionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// PIVOT and UNPIVOT share PivotRuleProvider.
        /// </summary>
        public override void Visit(PivotedTableReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new PivotRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// UNPIVOT form; same provider class.
        /// </summary>
        public override void Visit(UnpivotedTableReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new PivotRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The four overloads from here through PasswordAlterPrincipalOption share
        /// PrincipalOptionsRuleProvider.
        /// </summary>
        public override void Visit(IdentifierPrincipalOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new PrincipalOptionsRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Principal option with a literal value.
        /// </summary>
        public override void Visit(LiteralPrincipalOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new PrincipalOptionsRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// ON or OFF principal option.
        /// </summary>
        public override void Visit(OnOffPrincipalOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new PrincipalOptionsRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// PASSWORD option of ALTER LOGIN or ALTER USER.
        /// </summary>
        public override void Visit(PasswordAlterPrincipalOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new PrincipalOptionsRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// A parenthesised query such as (SELECT ...) inside a UNION; the inner query is visited
        /// afterwards.
        /// </summary>
        public override void Visit(QueryParenthesisExpression fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new QueryParenthesisExpressionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// RECEIVE has a provider of its own.
        /// </summary>
        public override void Visit(ReceiveStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ReceiveRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The five overloads from here through RestoreStatement share RestoreRuleProvider. Files
        /// and devices also sit under BACKUP statements, and there too they reach this provider,
        /// after BackupRuleProvider has run for the statement.
        /// </summary>
        public override void Visit(BackupRestoreFileInfo fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new RestoreRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }
        /// <summary>
        /// A backup device such as TO DISK; same provider class.
        /// </summary>
        public override void Visit(DeviceInfo fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new RestoreRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// MOVE option; it also reaches the RestoreOption overload below.
        /// </summary>
        public override void Visit(MoveRestoreOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new RestoreRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload for restore options; it runs for each option besides that option's own
        /// overload.
        /// </summary>
        public override void Visit(RestoreOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new RestoreRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// RESTORE statement; files, devices and options come after it.
        /// </summary>
        public override void Visit(RestoreStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new RestoreRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// RETURN is built without options.
        /// </summary>
        public override void Visit(ReturnStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ReturnStatementRuleProvider(_alignments);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// REVERT has a provider of its own.
        /// </summary>
        public override void Visit(RevertStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new RevertRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// REVOKE has a provider of its own.
        /// </summary>
        public override void Visit(RevokeStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new RevokeRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The four overloads from here through SelectStatement share SelectStatementRuleProvider.
        /// SELECT (SELECT 1) makes calls for the statement, the outer query, the subquery and the
        /// inner query, in that order.
        /// </summary>
        public override void Visit(QuerySpecification fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new SelectStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// A subquery used as a value; same provider class as the query around it.
        /// </summary>
        public override void Visit(ScalarSubquery fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new SelectStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        public override void Visit(SelectSetVariable fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new SelectStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Derives from StatementWithCtesAndXmlNamespaces, so that overload's provider also runs
        /// for every SELECT statement, before its query.
        /// </summary>
        public override void Visit(SelectStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new SelectStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The five overloads from here through SendStatement share ServiceBrokerRuleProvider.
        /// </summary>
        public override void Visit(BeginConversationTimerStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ServiceBrokerRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// BEGIN DIALOG; same provider class.
        /// </summary>
        public override void Visit(BeginDialogStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ServiceBrokerRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// END CONVERSATION; same provider class.
        /// </summary>
        public override void Visit(EndConversationStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ServiceBrokerRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// GET CONVERSATION GROUP; same provider class.
        /// </summary>
        public override void Visit(GetConversationGroupStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ServiceBrokerRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// SEND; same provider class.
        /// </summary>
        public override void Visit(SendStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ServiceBrokerRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// CursorDefinition also sits inside DECLARE ... CURSOR, so it reaches this provider after
        /// CursorRuleProvider has run for the declaration.
        /// </summary>
        public override void Visit(CursorDefinition fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new SetStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        public override void Visit(SetVariableStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new SetStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// SETUSER has a provider of its own.
        /// </summary>
        public override void Visit(SetUserStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new SetUserRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base of SELECT, INSERT, UPDATE, DELETE and MERGE statements, so it runs for each of them
        /// whether or not it has a WITH clause. With WITH c AS (...) SELECT ..., this provider runs
        /// for the statement, then again for the WITH clause.
        /// </summary>
        public override void Visit(StatementWithCtesAndXmlNamespaces fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new StatementWithCtesAndXmlNamespacesRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The WITH clause itself; its CTEs come after it.
        /// </summary>
        public override void Visit(WithCtesAndXmlNamespaces fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new StatementWithCtesAndXmlNamespacesRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The four overloads from here through TableReferenceWithAliasAndColumns share
        /// TableReferenceRuleProvider. Reference kinds deriving from the two alias base types also
        /// reach them, so a named table reaches this provider class twice.
        /// </summary>
        public override void Visit(DataModificationTableReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new TableReferenceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// A table named in FROM; it also reaches the TableReferenceWithAlias overload below.
        /// </summary>
        public override void Visit(NamedTableReference fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new TableReferenceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload for aliased table references, which covers derived tables, function tables
        /// and named tables.
        /// </summary>
        public override void Visit(TableReferenceWithAlias fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new TableReferenceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Base overload for references with alias and column list, such as derived tables.
        /// </summary>
        public override void Visit(TableReferenceWithAliasAndColumns fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new TableReferenceRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// COMMIT has a provider of its own.
        /// </summary>
        public override void Visit(CommitTransactionStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new TransactionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// TRUNCATE TABLE has a provider of its own.
        /// </summary>
        public override void Visit(TruncateTableStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new TruncateTableRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// TRY ... CATCH; statements in both blocks are children visited afterwards.
        /// </summary>
        public override void Visit(TryCatchStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new TryCatchRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// UPDATE t SET a = 1, b = 2 makes one call for the specification and then one per SET
        /// clause, three in all.
        /// </summary>
        public override void Visit(AssignmentSetClause fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new UpdateStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// The UPDATE specification, not the UpdateStatement around it, is routed here.
        /// </summary>
        public override void Visit(UpdateSpecification fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new UpdateStatementRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// VALUES (1, 2), (3, 4) makes one call for the source, then one per row, three in all.
        /// </summary>
        public override void Visit(RowValue fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ValuesRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// Source overload; its rows come after it.
        /// </summary>
        public override void Visit(ValuesInsertSource fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new ValuesRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// WAITFOR has a provider of its own.
        /// </summary>
        public override void Visit(WaitForStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new WaitForRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// WHILE; its body is a child visited afterwards.
        /// </summary>
        public override void Visit(WhileStatement fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new WhileRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }

        /// <summary>
        /// FOR XML RAW, ELEMENTS reaches CommonClauseRuleProvider for the clause, then this
        /// provider once per option, two in all.
        /// </summary>
        public override void Visit(XmlForClauseOption fragment) {
            _cancellationToken.ThrowIfCancellationRequested();
            var provider = new XmlForClauseOptionRuleProvider(_alignments, _options);
            provider.ProvideFor(fragment);
        }
    }
}
