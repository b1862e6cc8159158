/*
 * Lays out DECLARE variable statements. For several variables, the declarations are aligned as a
 * list against the DECLARE keyword. When VerticallyAlignDataTypes is on, two vertical groups on
 * the statement's alignment set line up each data type and whatever follows it, across all
 * declarations. Variable assignment alignment then runs from DECLARE. Each declared element that
 * has an initial value separately gets an equals-sign rule.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class DeclareRuleProvider : IRuleProvider<DeclareVariableStatement>
        , IRuleProvider<DeclareVariableElement> {
        readonly AlignmentSets _alignments;
        readonly ListRuleProvider _listRuleProvider;
        readonly LayoutOptions _options;
        readonly VariableAssignmentRuleProvider _variableAssignmentRuleProvider;

        public DeclareRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _variableAssignmentRuleProvider = new VariableAssignmentRuleProvider(_alignments, _options);
        }
        
        public void ProvideFor(DeclareVariableStatement fragment)
        {
            var declareToken =
                fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Declare);

            // A single declaration such as DECLARE @a int has no list to align, so list alignment
            // is only added for two or more.
            if (fragment.Declarations.Count > 1)
            {
                _listRuleProvider.AlignTo(fragment.Declarations, declareToken);
            }

            if (_options.VerticallyAlignDataTypes)
            {
                VerticallyAlignDeclareVariable(fragment);    
            }
            
            _variableAssignmentRuleProvider.Align(fragment, declareToken);
        }

        void VerticallyAlignDeclareVariable(DeclareVariableStatement fragment)
        {
            var verticalAlignsForDataType =
                _alignments.GetOrCreateAlignmentSet(fragment)
                                .AddVerticallyLinkedTokens();
            
            var verticalAlignsForAfterDataType =
                _alignments.GetOrCreateAlignmentSet(fragment)
                                .AddVerticallyLinkedTokens();
            
            foreach (var declareVariable in fragment.Declarations)
            {
                // The optional AS before a type (DECLARE @a AS int) is used as the alignment point
                // when it belongs to this declaration. Otherwise the result is null and the first
                // non-comment token of the type is used instead.
                var asToken = declareVariable.DataType
                            .GetNonWhitespaceTokensBeforeFragment()
                            .FirstTokenOfType(TSqlTokenType.As)
                            .IfWithinFragment(declareVariable);

                if (asToken != null)
                {
                    verticalAlignsForDataType.AddAlignmentPoint(asToken);
                }
                else
                {
                    verticalAlignsForDataType.AddAlignmentPoint(
                        declareVariable.DataType.GetNonWhitespaceTokens().FirstNonComment());
                }
                
                // The token after the data type, such as "=" in @a int = 1, is aligned only when
                // it lies inside this declaration.
                var afterDataTypeToken = declareVariable.DataType
                                           .GetNonWhitespaceTokensAfterFragment().FirstNonComment()
                                           .IfWithinFragment(declareVariable);
              
                if (afterDataTypeToken != null)
                {
                    verticalAlignsForAfterDataType.AddAlignmentPoint(afterDataTypeToken);
                }
                else
                {
                    // A declaration that ends at its type, such as @b int, gives its last token as
                    // an unaligned line-end point rather than an alignment point.
                    verticalAlignsForAfterDataType.AddUnalignedLineEndPoint(
                        declareVariable.GetNonWhitespaceTokensReversed().FirstNonComment());
                }
            }
        }

        public void ProvideFor(DeclareVariableElement fragment)
        {
            // Declarations without an initializer have a null Value and need no equals rule.
            if (fragment.Value != null)
            {
                // The token just before the value is kept only if it is an equals sign.
                var equals = fragment.Value.GetNonWhitespaceTokensBeforeFragment().FirstNonComment()
                                     .IfOfType(TSqlTokenType.EqualsSign);
                _alignments.AddRuleForEquals(equals, _options);
            }
        }
    }
}
