/*
 * Hands the layout of a T-SQL BEGIN...END block to BlockRuleProvider by finding four tokens: the
 * BEGIN token, the END token, the block's last token, and the start and end of the statements
 * inside it. For an atomic block, the contents are measured from the closing parenthesis of its
 * options rather than from BEGIN. The static helpers read only the fragment's own token stream.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    class BeginEndRuleProvider : IRuleProvider<BeginEndBlockStatement>
    {
        readonly AlignmentSets _alignments;
        readonly LayoutOptions _options;

        public BeginEndRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(BeginEndBlockStatement fragment)
        {
            // A new BlockRuleProvider is built for each block, and it shares this provider's
            // alignment sets and options.
            var blockRuleProvider = new BlockRuleProvider(_alignments, _options);

            TSqlParserToken beginToken;
            TokenRange contentsTokenRange;

            if (fragment is BeginEndAtomicBlockStatement)
            {
                beginToken = GetAtomicBeginToken(fragment);
                contentsTokenRange = GetAtomicContentsTokenRange(fragment);
            }
            else
            {
                beginToken = GetBeginToken(fragment);
                contentsTokenRange = GetContentsTokenRange(fragment);
            }

            // The block range runs to the fragment's last non-whitespace token. END is looked up
            // separately, so the two can be different tokens.
            var lastToken = fragment.GetNonWhitespaceTokensReversed().FirstOrDefault();
            var blockTokenRange = new TokenRange(beginToken, lastToken);

            var endToken = GetEndToken(fragment);
            blockRuleProvider.AlignBlock(blockTokenRange, contentsTokenRange, beginToken, endToken);
        }

        /// <summary>
        /// The contents start at the first token on a later line than the closing parenthesis, or
        /// at the first statement's first non-comment token if there is no such token. The contents
        /// end at the token found just before END. The block must hold at least one statement, or
        /// First() throws.
        /// </summary>
        public static TokenRange GetAtomicContentsTokenRange(BeginEndBlockStatement fragment)
        {
            var endToken = GetEndToken(fragment);

            var contentsStartToken = fragment.StatementList.Statements.First().GetNonWhitespaceTokens().FirstNonComment();
            // The first right parenthesis in the block is taken to be the one that closes the
            // atomic options.
            var closingParenthesisToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.RightParenthesis);
            var firstNonCommentTokenAfterClosingParenthesis = fragment.ScriptTokenStream.NonWhitespaceTokensBetween(closingParenthesisToken, contentsStartToken).FirstOrDefault(token => token.LineDifference(closingParenthesisToken) > 0) ?? contentsStartToken;
            var firstNonCommentTokenBeforeEndToken = fragment.GetNonWhitespaceTokensBeforeToken(endToken).FirstOrDefault();

            return new TokenRange(firstNonCommentTokenAfterClosingParenthesis, firstNonCommentTokenBeforeEndToken);
        }

        public static TokenRange GetContentsTokenRange(BeginEndBlockStatement fragment)
        {
            var beginToken = GetBeginToken(fragment);
            var endToken = GetEndToken(fragment);

            var contentsStartToken = fragment.StatementList.Statements.First().GetNonWhitespaceTokens().FirstNonComment();
            // This is like the atomic case, but measured from BEGIN's line. For "BEGIN\n -- note\n
            // SELECT 1 END", the comment is one line below BEGIN, so it starts the contents and is
            // laid out with the statements. A comment on BEGIN's own line has a line difference of
            // 0 and is skipped.
            var firstNonCommentTokenOnContentsStartLine = fragment.ScriptTokenStream.NonWhitespaceTokensBetween(beginToken, contentsStartToken).FirstOrDefault(token => token.LineDifference(beginToken) > 0) ?? contentsStartToken;
            var firstNonCommentTokenBeforeEndToken = fragment.GetNonWhitespaceTokensBeforeToken(endToken).FirstOrDefault();

            return new TokenRange(firstNonCommentTokenOnContentsStartLine, firstNonCommentTokenBeforeEndToken);
        }

        public static TSqlParserToken GetEndToken(BeginEndBlockStatement fragment)
        {
            // The search runs from the back, so it finds the block's final END and not the END of
            // a nested block.
            return fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.End);
        }

        public static TSqlParserToken GetBeginToken(BeginEndBlockStatement fragment)
        {
            return fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Begin);
        }

        public static TSqlParserToken GetAtomicBeginToken(BeginEndBlockStatement fragment)
        {
            // The parser starts an atomic block at its BEGIN, so BEGIN is looked up inside it as
            // in GetBeginToken.
            return fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Begin);
        }
    }
}
