/*
 * Lines up procedure parameters vertically, but only when VerticallyAlignColumnDefinitions is on;
 * otherwise it adds nothing. It creates three vertically linked token groups on the alignment set
 * of the parent fragment. It then walks the parameters once and adds each parameter's matching
 * tokens to the groups, so that like tokens share a column across parameters.
 */
using System.Collections.Generic;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection.Rules;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders.Common
{
    internal class ProcedureParameterRuleProvider
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public ProcedureParameterRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void AlignTo(IEnumerable<ProcedureParameter> procedureParameters, TSqlFragment parentFragment)
        {
            if (!_options.VerticallyAlignColumnDefinitions)
                return;

            // All three groups are added through GetOrCreateAlignmentSet with the same parent
            // fragment, so they share that fragment's set.
            var variableNameAlignmentRule = _alignments
                .GetOrCreateAlignmentSet(parentFragment)
                .AddVerticallyLinkedTokens();
            var parameterModifierAlignmentRule = _alignments
                .GetOrCreateAlignmentSet(parentFragment)
                .AddVerticallyLinkedTokens();
            var dataTypeAlignmentRule = _alignments
                .GetOrCreateAlignmentSet(parentFragment)
                .AddVerticallyLinkedTokens();

            foreach (var procedureParameter in procedureParameters)
            {
                // This is the first non-comment token of the parameter's data type, not of the
                // parameter as a whole.
                var paramNameToken = procedureParameter.DataType.GetNonWhitespaceTokens()
                    .FirstNonComment();
                variableNameAlignmentRule.AddAlignmentPoint(paramNameToken);

                // With a modifier, the first non-comment token after the data type is aligned;
                // parameters with no modifier add no point to this group.
                if (procedureParameter.Modifier != ParameterModifier.None)
                {
                    var paramModifierToken = procedureParameter.DataType.GetNonWhitespaceTokensAfterFragment()
                        .FirstNonComment();
                    parameterModifierAlignmentRule.AddAlignmentPoint(paramModifierToken);
                }

                // Searches the whole parameter for an OUTPUT identifier; if none is found, the
                // parameter adds no point to this group.
                var outputToken = procedureParameter.GetNonWhitespaceTokens().FirstIdentifierToken("OUTPUT");
                if (outputToken != null)
                {
                    dataTypeAlignmentRule.AddAlignmentPoint(outputToken);
                }
            }
        }
    }
}
