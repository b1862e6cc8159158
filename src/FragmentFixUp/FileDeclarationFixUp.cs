/*
 * Moves the start of a FILE declaration to its first left parenthesis: that token is found among
 * the fragment's non-whitespace tokens, and its position in the script token stream becomes
 * FirstTokenIndex.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers;

namespace Format.Engine.FragmentFixUp
{
    internal class FileDeclarationFixUp : IFragmentFixUp<FileDeclaration>
    {
        public void FixUp(FileDeclaration fragment)
        {
            // Start the FileDeclaration at its opening parenthesis
            TSqlParserToken specialToken = 
                fragment.GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            
            int firstTokenIndex = fragment.ScriptTokenStream.BinaryIndexOf(specialToken);
            // Only the start moves; LastTokenIndex stays as the parser set it.
            fragment.FirstTokenIndex = firstTokenIndex;
        }
    }
}
