/*
 * Carries one parsed formatting comment; the factory sets ContinueFormatting to false for an "off"
 * comment and true for an "on" comment.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.CommentTags
{
    internal class FormattingCommentTag : ICommentTag
    {
        public bool ContinueFormatting { get; private set; }

        public FormattingCommentTag(bool continueFormatting)
        {
            ContinueFormatting = continueFormatting;
        }
    }
}
