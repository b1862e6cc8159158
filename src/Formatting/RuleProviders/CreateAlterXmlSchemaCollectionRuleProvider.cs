/*
 * Adds one clause break for CREATE and ALTER XML SCHEMA COLLECTION statements. In both cases the
 * break is placed on the first non-comment token of the statement's Expression fragment. The two
 * methods differ only in the statement type they accept.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterXmlSchemaCollectionRuleProvider :
        IRuleProvider<CreateXmlSchemaCollectionStatement>,
        IRuleProvider<AlterXmlSchemaCollectionStatement>
    {
        private readonly AlignmentSets _alignments;

        public CreateAlterXmlSchemaCollectionRuleProvider(AlignmentSets alignments)
        {
            _alignments = alignments;
        }
        public void ProvideFor(CreateXmlSchemaCollectionStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var breakRule = alignmentSet.AddBreakRuleForClauses();
            // Although the variable is named asToken, the search covers only the Expression
            // fragment's own tokens. The break therefore falls at the start of the schema
            // expression, skipping any leading comment.
            var asToken = FragmentHelpers.GetNonWhitespaceTokens(fragment.Expression).FirstNonComment();
            breakRule.BreakOn(asToken);
        }

        public void ProvideFor(AlterXmlSchemaCollectionStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var breakRule = alignmentSet.AddBreakRuleForClauses();
            // Same token choice as for CREATE: the first non-comment token of the expression.
            var asToken = FragmentHelpers.GetNonWhitespaceTokens(fragment.Expression).FirstNonComment();
            breakRule.BreakOn(asToken);
        }
    }
}
