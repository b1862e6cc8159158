/*
 * Formats DECLARE @t TABLE (...) statements by handing the work to the shared table helper. The
 * helper receives the statement, its table definition and the DECLARE keyword, which it uses as
 * the anchor for the common table layout.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class DeclareTableVariableRuleProvider : IRuleProvider<DeclareTableVariableStatement>
    {
        readonly TableRuleProviderHelper _tableRuleProviderHelper;

        public DeclareTableVariableRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _tableRuleProviderHelper = new TableRuleProviderHelper(alignments, options
                                                                       );
        }

        public void ProvideFor(DeclareTableVariableStatement fragment)
        {
            // The DECLARE keyword is passed as the anchor token for the helper's layout.
            var token = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Declare);
            _tableRuleProviderHelper.ProvideForCommonTable(fragment, fragment.Body.Definition, token);
        }
    }
}
