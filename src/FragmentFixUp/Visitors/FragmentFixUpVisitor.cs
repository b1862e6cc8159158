/*
 * Walks a parsed T-SQL tree and, at each node of a handled type, passes that node to a dedicated
 * fix-up class. SqlFormatter runs it through Accept after a successful parse and before
 * TopLevelVisitor collects alignment rules, so later passes see the tree only after these calls.
 * Every override repeats one pattern: check the shared cancellation token, create a new fix-up
 * instance, then call FixUp with the node. Several related node types share one fix-up class, and
 * some nodes match more than one override through their base types.
 */
using System.Threading;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp.Visitors
{
    /// <summary>
    /// Only Visit overrides are used, not ExplicitVisit, so ScriptDom's traversal still descends
    /// into every child after each call; nodes nested inside a handled node are reached and passed
    /// to their own fix-ups as well.
    /// </summary>
    public class FragmentFixUpVisitor : TSqlFragmentVisitor
    {
        /// <summary>
        /// Checked at the start of every override, so a cancelled request stops the walk at the
        /// next handled node with OperationCanceledException; nodes of unhandled types pass without
        /// any check.
        /// </summary>
        private readonly CancellationToken _cancellationToken;

        public FragmentFixUpVisitor(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Each call builds its own fix-up object, so no state is carried from one node to the
        /// next; the same holds for every override below.
        /// </summary>
        public override void Visit(AlterColumnEncryptionKeyStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AlterColumnFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// Reached for both CREATE ENDPOINT and ALTER ENDPOINT statements, since both node types
        /// derive from this base and ScriptDom's default visitor also calls Visit for base types.
        /// </summary>
        public override void Visit(AlterCreateEndpointStatementBase fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AlterCreateEndpointStatementBaseFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// Protocol options go to the same class as the endpoint statement, so one ENDPOINT
        /// statement triggers both the statement-level call and one call per option, with the
        /// statement first because options are its children.
        /// </summary>
        public override void Visit(EndpointProtocolOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AlterCreateEndpointStatementBaseFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// Nested IF statements, including ones in an ELSE branch, are each visited and handled
        /// separately, outer before inner.
        /// </summary>
        public override void Visit(IfStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new IfStatementFixUp();
            visitor.FixUp(fragment);

        }

        /// <summary>
        /// An ALTER EVENT SESSION node is also an EventSessionStatement, so it gets this fix-up
        /// and, through the base-type call, EventSessionFixUp further down.
        /// </summary>
        public override void Visit(AlterEventSessionStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AlterEventSessionFixUp();
            visitor.FixUp(fragment);

        }

        public override void Visit(AlterServerConfigurationBufferPoolExtensionOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AlterServerConfigurationBufferPoolExtensionOptionFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// Handles one dropped element; the enclosing ALTER TABLE ... DROP statement is handled
        /// separately by AlterTableFragmentFixUp below, so a statement dropping two elements gives
        /// three FixUp calls.
        /// </summary>
        public override void Visit(AlterTableDropTableElement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AlterTableDropTableElementFixUp();
            visitor.FixUp(fragment);
        }

        #region AlterTableFragmentFixUp

        /// <summary>
        /// The three ALTER TABLE statement kinds in this region share AlterTableFragmentFixUp;
        /// AlterTableSetStatement, another ALTER TABLE form, goes to TableOptionFixUp instead.
        /// </summary>
        public override void Visit(AlterTableAddTableElementStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AlterTableFragmentFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(AlterTableAlterColumnStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AlterTableFragmentFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(AlterTableDropTableElementStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AlterTableFragmentFixUp();
            visitor.FixUp(fragment);
        }
        #endregion

        public override void Visit(ApplicationRoleOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new ApplicationRoleOptionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(AtomicBlockOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AtomicBlockOptionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(AvailabilityReplicaOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new AvailabilityReplicaOptionFixUp();
            visitor.FixUp(fragment);
        }

        #region BackupRestoreFragments

        /// <summary>
        /// Backup, restore, file and device nodes share BackupRestoreFragmentsFixUp; subclasses of
        /// BackupOption and RestoreOption reach these overrides through the base-type call.
        /// </summary>
        public override void Visit(BackupOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new BackupRestoreFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(BackupRestoreFileInfo fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new BackupRestoreFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(DeviceInfo fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new BackupRestoreFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(RestoreOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new BackupRestoreFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        #endregion

        /// <summary>
        /// Chained AND/OR conditions parse as nested BooleanBinaryExpression nodes, so a condition
        /// such as a AND b AND c triggers this fix-up twice, outer node first.
        /// </summary>
        public override void Visit(BooleanBinaryExpression fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new BooleanExpressionFixUp();
            visitor.FixUp(fragment);
        }

        #region BrokerPriorityFragments fixups
        /// <summary>
        /// Parameters and the statement itself go through the same class; CREATE and ALTER BROKER
        /// PRIORITY both derive from BrokerPriorityStatement.
        /// </summary>
        public override void Visit(BrokerPriorityParameter fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new BrokerPriorityFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(BrokerPriorityStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new BrokerPriorityFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        #endregion

        public override void Visit(CertificateOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new CertificateFragmentFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(FileEncryptionSource fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new CertificateFragmentFixUp();
            visitor.FixUp(fragment);
        }

        #region ColumnEncryptionDefinition fragments
        /// <summary>
        /// Column encryption definitions and their parameters share one class; each parameter node
        /// is visited after the definition that holds it.
        /// </summary>
        public override void Visit(ColumnEncryptionDefinition fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new ColumnEncryptionDefinitionFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(ColumnEncryptionDefinitionParameter fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new ColumnEncryptionDefinitionFragmentsFixUp();
            visitor.FixUp(fragment);
        }
        #endregion

        public override void Visit(ColumnMasterKeyParameter fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new ColumnMasterKeyParameterFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// Runs for every COMMIT, including ones nested deep inside procedure bodies or blocks.
        /// </summary>
        public override void Visit(CommitTransactionStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new CommitTransactionStatementFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// Crypto mechanisms also form the Cryptos list of ADD SIGNATURE statements that
        /// AddSignatureRuleProvider aligns; this fix-up runs on them before that rule provider
        /// does.
        /// </summary>
        public override void Visit(CryptoMechanism fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new CryptoMechanismFixUp();
            visitor.FixUp(fragment);
        }

        #region DatabaseOptionFixUp 
        /// <summary>
        /// RemoteDataArchiveDatabaseOption derives from DatabaseOption, so with base-type visits it
        /// reaches DatabaseOptionFixUp twice, once through each override.
        /// </summary>
        public override void Visit(AlterDatabaseScopedConfigurationSetStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new DatabaseOptionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(DatabaseOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new DatabaseOptionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(RemoteDataArchiveDatabaseOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new DatabaseOptionFixUp();
            visitor.FixUp(fragment);
        }
        #endregion

        public override void Visit(DialogOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new DialogOptionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(DropClusteredConstraintStateOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new DropClusteredConstraintStateOptionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(EndConversationStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new EndConversationStatementFixUp();
            visitor.FixUp(fragment);
        }

        #region EventSessionFragments
        /// <summary>
        /// Event and target declarations and the session statement share EventSessionFixUp; CREATE
        /// EVENT SESSION reaches it through the EventSessionStatement base.
        /// </summary>
        public override void Visit(EventDeclaration fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new EventSessionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(EventSessionStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new EventSessionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(TargetDeclaration fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new EventSessionFixUp();
            visitor.FixUp(fragment);
        }

        #endregion

        /// <summary>
        /// Applies to EXECUTE AS contexts wherever they appear in the tree.
        /// </summary>
        public override void Visit(ExecuteContext fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new ExecuteContextFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// Applies to every EXISTS predicate wherever it sits, including WHERE clauses and IF
        /// conditions, since the walk descends into all expressions.
        /// </summary>
        public override void Visit(ExistsPredicate fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new ExistsPredicateFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(ExternalDataSourceOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new ExternalDataSourceOptionFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// FileDeclaration and FileDeclarationOption use separate classes; an option node is
        /// reached as a child of its declaration, after it.
        /// </summary>
        public override void Visit(FileDeclaration fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new FileDeclarationFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(FileDeclarationOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new FileDeclarationOptionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(FileGroupDefinition fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new FileGroupDefinitionFixUp();
            visitor.FixUp(fragment);
        }

        #region FullTextFragmentVisitors
        /// <summary>
        /// Full-text index actions and full-text catalog and index options share
        /// FullTextFragmentFixUp.
        /// </summary>
        public override void Visit(AddAlterFullTextIndexAction fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new FullTextFragmentFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(FullTextCatalogOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new FullTextFragmentFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(FullTextIndexOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new FullTextFragmentFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(SetSearchPropertyListAlterFullTextIndexAction fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new FullTextFragmentFixUp();
            visitor.FixUp(fragment);
        }


        #endregion

        /// <summary>
        /// IndexOption is the base of many specific index option types, so this fires for each of
        /// them through the base-type call.
        /// </summary>
        public override void Visit(IndexOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new IndexOptionFixUp();
            visitor.FixUp(fragment);
        }

        #region OptimizerHintFixUp 
        /// <summary>
        /// SelectStatement and the INSERT, UPDATE, DELETE and MERGE statements derive from
        /// StatementWithCtesAndXmlNamespaces, so each of them reaches OptimizerHintFixUp; a SELECT
        /// also gets SelectStatementFixUp from its own override.
        /// </summary>
        public override void Visit(OptimizeForOptimizerHint fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new OptimizerHintFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// Fires for every statement type derived from StatementWithCtesAndXmlNamespaces, not only
        /// statements that have a WITH clause.
        /// </summary>
        public override void Visit(StatementWithCtesAndXmlNamespaces fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new OptimizerHintFixUp();
            visitor.FixUp(fragment);
        }
        #endregion
        public override void Visit(PrincipalOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new PrincipalOptionFixUp();
            visitor.FixUp(fragment);
        }
        /// <summary>
        /// ALTER DATABASE ... SET statements go to QueryStoreClearAllOptionFixUp; the options
        /// inside the statement are then visited as children and reach DatabaseOptionFixUp above.
        /// </summary>
        public override void Visit(AlterDatabaseSetStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new QueryStoreClearAllOptionFixUp();
            visitor.FixUp(fragment);
        }
        public override void Visit(QueueOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new QueueOptionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(RemoteServiceBindingOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new RemoteServiceBindingOptionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(ResourcePoolParameter fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new ResourcePoolParameterFixUp();
            visitor.FixUp(fragment);
        }

        #region ResultsSetFragments FixUp
        /// <summary>
        /// Result set definitions and the RESULT SETS execute option share one class; the option is
        /// visited before the definitions it contains.
        /// </summary>
        public override void Visit(ResultSetDefinition fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new ResultsSetFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(ResultSetsExecuteOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new ResultsSetFragmentsFixUp();
            visitor.FixUp(fragment);
        }
        #endregion

        #region SecurityPolicyFragments FixUp
        /// <summary>
        /// Options, predicate actions and the policy statement share SecurityPolicyFragmentsFixUp;
        /// both CREATE and ALTER SECURITY POLICY reach it through the statement base.
        /// </summary>
        public override void Visit(SecurityPolicyOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new SecurityPolicyFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(SecurityPolicyStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new SecurityPolicyFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(SecurityPredicateAction fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new SecurityPolicyFragmentsFixUp();
            visitor.FixUp(fragment);
        }
        #endregion

        /// <summary>
        /// Applies to functions whose RETURNS clause is a SELECT, that is, inline table-valued
        /// functions.
        /// </summary>
        public override void Visit(SelectFunctionReturnType fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new SelectFunctionReturnTypeFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// A SELECT reaches both this override and the StatementWithCtesAndXmlNamespaces one, each
        /// with its own fix-up class.
        /// </summary>
        public override void Visit(SelectStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new SelectStatementFixUp();
            visitor.FixUp(fragment);
        }

        #region SpatialFragments FixUp

        /// <summary>
        /// GridsSpatialIndexOption derives from SpatialIndexOption, so a GRIDS option gets
        /// SpatialFragmentsFixUp through both of those overrides; bounding box parameters are
        /// visited as children of their option.
        /// </summary>
        public override void Visit(BoundingBoxParameter fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new SpatialFragmentsFixUp();
            visitor.FixUp(fragment);
        }


        public override void Visit(GridsSpatialIndexOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new SpatialFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(SpatialIndexOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new SpatialFragmentsFixUp();
            visitor.FixUp(fragment);
        }

        #endregion

        public override void Visit(StatisticsOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new StatisticsOptionFixUp();
            visitor.FixUp(fragment);

        }

        /// <summary>
        /// Period definitions sit inside CREATE TABLE statements, whose own node is handled earlier
        /// in the walk by TableOptionFixUp below.
        /// </summary>
        public override void Visit(SystemTimePeriodDefinition fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new SystemTimePeriodDefinitionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(SystemVersioningTableOption fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new SystemVersioningTableOptionFixUp();
            visitor.FixUp(fragment);
        }

        #region TableStatementsFixUp
        /// <summary>
        /// ALTER TABLE ... SET, CREATE TABLE and CREATE TYPE ... AS TABLE share TableOptionFixUp.
        /// </summary>
        public override void Visit(AlterTableSetStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new TableOptionFixUp();
            visitor.FixUp(fragment);

        }

        public override void Visit(CreateTableStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new TableOptionFixUp();
            visitor.FixUp(fragment);
        }

        public override void Visit(CreateTypeTableStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new TableOptionFixUp();
            visitor.FixUp(fragment);
        }

        #endregion

        /// <summary>
        /// TriggerStatementBody is the base of the CREATE, ALTER and CREATE OR ALTER trigger
        /// statements, so each reaches this override through the base-type call.
        /// </summary>
        public override void Visit(TriggerStatementBody fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new TriggerStatementBodyFixUp();
            visitor.FixUp(fragment);
        }

        /// <summary>
        /// Any node type without an override here passes through untouched and without a
        /// cancellation check.
        /// </summary>
        public override void Visit(TruncateTableStatement fragment)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var visitor = new TruncateTableStatementFixUp();
            visitor.FixUp(fragment);
        }
    }
}
