/*
 * Sets spacing around the parentheses of data type references. For a SQL type with parameters,
 * such as varchar(50), the opening parenthesis gets whitespace controlled by
 * SpaceBetweenDataTypeAndParameters. The closing parenthesis gets a fixed whitespace rule unless
 * the next non-comment token after it is a closing token. An XML type gets only the
 * opening-parenthesis rule, and only when it carries a CONTENT or DOCUMENT option.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class DataTypeRuleProvider : IRuleProvider<SqlDataTypeReference>
        , IRuleProvider<XmlDataTypeReference> {
        readonly AlignmentSets _alignments;
        readonly LayoutOptions _options;

        public DataTypeRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }
        
        public void ProvideFor(SqlDataTypeReference fragment)
        {
            // Types without parameters, such as int, have no parentheses, so no rule is added.
            // When the count is positive, both a left and a right parenthesis exist to find.
            if (fragment.Parameters.Count > 0)
            {
                var firstToken = fragment.GetNonWhitespaceTokens().
                        FirstTokenOfType(TSqlTokenType.LeftParenthesis);

                _alignments.GetOrCreateAlignmentSet(firstToken)
                    .SetWhitespace(0                        
                        , _options.SpaceBetweenDataTypeAndParameters);
                
                var rightParen = fragment.GetNonWhitespaceTokens()
                                 .FirstTokenOfType(TSqlTokenType.RightParenthesis);

                // Looks past the ")" to the first non-comment token and checks whether it is a
                // closing token.
                var closeParenOnItsOwnLine = fragment.GetNonWhitespaceTokensAfterToken(rightParen)
                                                     .FirstNonComment()
                                                     .IsClosingToken();
                
                if (!closeParenOnItsOwnLine)
                {
                    _alignments.GetOrCreateAlignmentSet(rightParen)
                               .SetWhitespace(0, false, true, false);
                }
            }
        }

        public void ProvideFor(XmlDataTypeReference fragment)
        {
            // With XmlDataTypeOption.None the type is written as plain xml with no parenthesised
            // schema, so there is no opening parenthesis to space.
            if (fragment.XmlDataTypeOption != XmlDataTypeOption.None)
            {
                var firstToken = fragment.GetNonWhitespaceTokens().
                        FirstTokenOfType(TSqlTokenType.LeftParenthesis);

                _alignments.GetOrCreateAlignmentSet(firstToken)
                    .SetWhitespace(0                        
                        , _options.SpaceBetweenDataTypeAndParameters);
            }
        }
    }
}
