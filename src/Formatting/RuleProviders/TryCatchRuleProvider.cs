/*
 * Lays out a BEGIN TRY ... END TRY BEGIN CATCH ... END CATCH statement. It locates the BEGIN and
 * END tokens of each block and the range of content tokens between them, then hands both blocks to
 * a BlockRuleProvider. The public static helpers do the token lookups and use no instance state.
 * ProvideFor combines them: it aligns the try block in place, aligns the catch block on a new
 * line, then adds a whitespace rule for the whole catch range. A content range starts at the first
 * token on a line after the TRY or CATCH keyword, so a comment on its own line there is included
 * in the block.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class TryCatchRuleProvider : IRuleProvider<TryCatchStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public TryCatchRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(TryCatchStatement fragment)
        {
            // A fresh BlockRuleProvider is built per statement, sharing _alignments and _options
            // with this provider.
            var blockRuleProvider = new BlockRuleProvider(_alignments, _options);

            var tryBeginToken = GetTryBeginToken(fragment);
            var tryEndToken = GetTryEndToken(fragment);
            var tryContentsTokenRange = GetTryContentsTokenRange(fragment);
            blockRuleProvider.AlignBlock(new TokenRange(tryBeginToken, tryEndToken), tryContentsTokenRange, tryBeginToken, tryEndToken);

            var catchBeginToken = GetCatchBeginToken(fragment);
            var catchEndToken = GetCatchEndToken(fragment);
            var catchTokenRange = new TokenRange(catchBeginToken, catchEndToken);
            var catchContentsTokenRange = GetCatchContentsTokenRange(fragment);
            blockRuleProvider.AlignBlockOnNewLine(catchTokenRange, catchContentsTokenRange, catchBeginToken, catchEndToken);

            var catchBeginCatchAlignment = _alignments.GetOrCreateAlignmentSet(catchTokenRange);
            // Applies whitespace 1 with all three flags false to the alignment set keyed by the
            // full BEGIN CATCH ... END range.
            catchBeginCatchAlignment.SetWhitespace(1, false, false, false);
        }

        public static TokenRange GetCatchContentsTokenRange(TryCatchStatement fragment)
        {
            var catchBeginToken = GetCatchBeginToken(fragment);
            var catchEndToken = GetCatchEndToken(fragment);
            // An empty CATCH block has no first statement, so firstToken falls back to the catch
            // END token and the scan below covers only what lies between CATCH and END.
            var firstStatement = fragment.CatchStatements.Statements.FirstOrDefault();
            var firstStatementToken = firstStatement?.GetNonWhitespaceTokens()?.FirstNonComment();
            var firstToken = firstStatementToken ?? GetCatchEndToken(fragment);

            var beginCatchKeyword =
                fragment.CatchStatements
                    .GetNonWhitespaceTokensAfterToken(catchBeginToken)
                    .FirstNonComment()
                    .IfOfType("CATCH");

            // Picks the first token on a later line than CATCH, for example a comment on its own
            // line above the first statement. If there is none, it falls back to the first
            // statement token, which is null for an empty block.
            var firstTokenOnSeparateLine = fragment.ScriptTokenStream
                .NonWhitespaceTokensBetween(beginCatchKeyword, firstToken)
                .FirstOrDefault(token => token.LineDifference(beginCatchKeyword) > 0) ?? firstStatementToken;

            // Null is returned only when the block has no statements and nothing after CATCH sits
            // on a later line, so callers must handle a missing contents range.
            if (firstTokenOnSeparateLine != null)
            {
                var lastTokenOnSeparateLine = fragment
                    .CatchStatements
                    .GetNonWhitespaceTokensBeforeToken(catchEndToken)
                    .FirstOrDefault();
                return new TokenRange(firstTokenOnSeparateLine, lastTokenOnSeparateLine);
            }
            return null;
        }

        /// <summary>
        /// With statements present, BEGIN is searched among the tokens before the catch statements.
        /// With an empty CATCH block, the statement's tokens are scanned in reverse, so the last
        /// BEGIN in the statement, the one opening BEGIN CATCH, is returned.
        /// </summary>
        public static TSqlParserToken GetCatchBeginToken(TryCatchStatement fragment)
        {
            return fragment.CatchStatements.Statements.Any()
                ? fragment.CatchStatements.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.Begin)
                : fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.Begin);
        }

        /// <summary>
        /// Mirrors GetCatchBeginToken: for an empty CATCH block, the reversed scan yields the
        /// statement's last END, which belongs to END CATCH.
        /// </summary>
        public static TSqlParserToken GetCatchEndToken(TryCatchStatement fragment)
        {
            return fragment.CatchStatements.Statements.Any()
                ? fragment.CatchStatements.GetNonWhitespaceTokensAfterFragment().FirstTokenOfType(TSqlTokenType.End)
                : fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.End);
        }

        public static TokenRange GetTryContentsTokenRange(TryCatchStatement fragment)
        {
            // Holds the first non-comment token of the first TRY statement. First throws if the
            // TRY block has no statements, so a non-empty TRY block is a precondition.
            var tryEndToken = fragment.TryStatements.Statements.First().GetNonWhitespaceTokens().FirstNonComment();

            // Finds the BEGIN before the TRY statements, takes the next non-comment token after it
            // and passes it through IfOfType for TRY.
            var beginTryKeyword =
                fragment.TryStatements
                    .GetNonWhitespaceTokensAfterToken(
                        fragment.TryStatements
                            .GetNonWhitespaceTokensBeforeFragment()
                            .FirstTokenOfType(TSqlTokenType.Begin),
                        false)
                    .FirstNonComment()
                    .IfOfType("TRY");

            var firstTokenOnSeparateLine = fragment.ScriptTokenStream
                .NonWhitespaceTokensBetween(beginTryKeyword, tryEndToken)
                .FirstOrDefault(token => token.LineDifference(beginTryKeyword) > 0) ?? tryEndToken;

            // This is the END closing the TRY block, the same token GetTryEndToken returns. The
            // range ends at the token that GetNonWhitespaceTokensBeforeToken yields first for it.
            var containingTokenFromUser = fragment.TryStatements.GetNonWhitespaceTokensAfterFragment().FirstTokenOfType(TSqlTokenType.End);
            var lastTokenOnSeparateLine = fragment.TryStatements.GetNonWhitespaceTokensBeforeToken(containingTokenFromUser).FirstOrDefault();
            return new TokenRange(firstTokenOnSeparateLine, lastTokenOnSeparateLine);
        }

        public static TSqlParserToken GetTryBeginToken(TryCatchStatement fragment)
        {
            return fragment.TryStatements.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.Begin);
        }

        public static TSqlParserToken GetTryEndToken(TryCatchStatement fragment)
        {
            return fragment.TryStatements.GetNonWhitespaceTokensAfterFragment().FirstTokenOfType(TSqlTokenType.End);
        }
    }
}
