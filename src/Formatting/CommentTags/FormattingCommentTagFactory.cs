/*
 * Turns single-line comments that switch formatting off or on into FormattingCommentTag values.
 * Both patterns are case-insensitive and anchored at the comment start. They allow any whitespace
 * around the words and do not check text after the keyword, so "--sql prompt FORMATTING off now"
 * matches.
 */
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.CommentTags
{
    internal static class FormattingCommentTagFactory
    {
        #region Constant

        private static readonly Regex s_FormattingOffRegex =
            new Regex(@"^\s*--\s*SQL\s+Prompt\s+formatting\s+off\s*", RegexOptions.IgnoreCase);

        private static readonly Regex s_FormattingOnRegex =
            new Regex(@"^\s*--\s*SQL\s+Prompt\s+formatting\s+on\s*", RegexOptions.IgnoreCase);

        #endregion

        #region Methods

        /// <summary>
        /// Any other token type, multiline comments included, yields null. The off pattern is
        /// tested first, and a comment matching neither pattern also gives null.
        /// </summary>
        public static FormattingCommentTag TryGetFormattingCommentTag(TSqlParserToken token)
        {
            if (token.TokenType != TSqlTokenType.SingleLineComment)
            {
                return null;
            }

            if (s_FormattingOffRegex.IsMatch(token.Text))
            {
                return new FormattingCommentTag(false);
            }

            return s_FormattingOnRegex.IsMatch(token.Text)
                ? new FormattingCommentTag(true)
                : null;
        }

        #endregion
    }
}
