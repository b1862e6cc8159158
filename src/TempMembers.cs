namespace Format.Engine.Formatting.RuleProviders {
 using Microsoft.SqlServer.TransactSql.ScriptDom;
 internal partial class CreateAlterColumnEncryptionKeyRuleProvider { public void ProvideFor(ColumnEncryptionKeyValue f) {} }
 internal partial class CreateAlterSecurityPolicyRuleProvider { public void ProvideFor(SecurityPredicateAction f) {} }
 internal partial class SelectStatementRuleProvider { public void ProvideFor(QuerySpecification f) {} }
}
namespace Format.Engine.FragmentFixUp {
 using Microsoft.SqlServer.TransactSql.ScriptDom;
 internal partial class SecurityPolicyFragmentsFixUp { public void FixUp(SecurityPredicateAction f) {} }
}
