/*
 * Sets the layout rules for a column's ENCRYPTED WITH (...) clause. Each parameter first gets the
 * general fragment rules and then the equals-sign rule. After that, the whole parameter list is
 * aligned to the ENCRYPTED keyword through a list provider set up for constraint options. Because
 * the class also implements the parameter interface, a parameter can be handled on its own through
 * that overload.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleCollection;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class ColumnEncryptionDefinitionRuleProvider : IRuleProvider<ColumnEncryptionDefinition>, IRuleProvider<ColumnEncryptionDefinitionParameter>
    {
        private readonly AlignmentSets _alignments;
        private readonly FragmentRuleProvider _fragmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        
        public ColumnEncryptionDefinitionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _fragmentRuleProvider = new FragmentRuleProvider(_alignments, _options);
            _parenthesisedListRuleProvider = ParenthesisedListRuleProvider.ForConstraintOptions(_alignments, _options);
        }
        
        public void ProvideFor(ColumnEncryptionDefinition fragment)
        {
            foreach (var parameter in fragment.Parameters)
            {
                _fragmentRuleProvider.ProvideFor(parameter);
                // Calls the parameter overload directly so that each parameter gets the equals
                // rule in the same pass as its general rules.
                ProvideFor(parameter);
            }
            TSqlParserToken encryptedToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("ENCRYPTED");
            // Runs once all parameters have their own rules. The parenthesised list, as in
            // ENCRYPTED WITH (COLUMN_ENCRYPTION_KEY = k, ...), is anchored to ENCRYPTED.
            _parenthesisedListRuleProvider.AlignListTo(fragment.Parameters, encryptedToken);
        }
        
        public void ProvideFor(ColumnEncryptionDefinitionParameter fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
