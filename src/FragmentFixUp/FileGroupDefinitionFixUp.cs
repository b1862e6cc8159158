/*
 * Gives a filegroup definition its token range from the parentheses it contains. Then, when the
 * token just before it is PRIMARY or ON, the definition is made to start at that keyword.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers;

namespace Format.Engine.FragmentFixUp
{
    internal class FileGroupDefinitionFixUp : IFragmentFixUp<FileGroupDefinition>
    {
        public void FixUp(FileGroupDefinition fragment)
        {

            // If the first token index is not still -1
            // the pass has already processed this fragment
            if (fragment.FirstTokenIndex != -1)
            {
                return;
            }

            // This runs before the keyword lookup, so the range taken from the parentheses still
            // stands when neither PRIMARY nor ON is found.
            fragment.PopulateTokenInformationFromContainedParentheses();
            
            // Start the FileGroupDefinition at 'PRIMARY' or 'ON'
            IEnumerable<TSqlParserToken> previousTokens = fragment.GetNonWhitespaceTokensBeforeFragment();
            // Both branches test the same first non-comment token before the fragment. PRIMARY is
            // taken first, ON is the fallback, and any other token gives null.
            TSqlParserToken specialToken =
                previousTokens
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.Primary)
                    ??
                    previousTokens
                        .FirstNonComment()
                        .IfOfType(TSqlTokenType.On);
            
            if (specialToken != null)
            {
                int firstTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(specialToken);
                fragment.FirstTokenIndex = firstTokenIndex;
            }
        }
    }
}
