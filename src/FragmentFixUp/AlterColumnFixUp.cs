using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    /// <remarks>
    /// This fix up shifts the end of the fragment to include the
    /// closing parenthesis that follows the column encryption key values.
    /// </remarks>
    class AlterColumnFixUp : IFragmentFixUp<AlterColumnEncryptionKeyStatement>
    {
        /// <summary>
        /// Extends the statement end to the closing parenthesis after the key values, but only when
        /// it is the next non-comment token.
        /// </summary>
        public void FixUp(AlterColumnEncryptionKeyStatement fragment)
        {
            var columnEncryptionKeyNameWrapper = FragmentHelpers.GetNonWhitespaceTokensAfterFragment(fragment.ColumnEncryptionKeyValues)
                .FirstNonComment();

            if (columnEncryptionKeyNameWrapper.IsOfType(TSqlTokenType.RightParenthesis))
            {
                fragment.ShiftFragmentEndToToken(columnEncryptionKeyNameWrapper);
            }
        }
    }
}
