/*
 * Copies the source's line breaks into the shared alignment sets in four places: between
 * consecutive statements, inside block delimiters (handed to ExistingBlockSpacingPreserver), as
 * empty lines within a statement, and after the script's final statement. Each path collects a run
 * of tokens and records every positive line difference between neighbours as whitespace on the
 * later token. The FragmentStack supplies the parent, the previous statement and the script.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers
{
    class ExistingSpacingPreserver
    {
        private readonly AlignmentSets _alignments;
        private readonly ExistingBlockSpacingPreserver _blockPreserver;

        public ExistingSpacingPreserver(AlignmentSets alignments)
        {
            _alignments = alignments;
            _blockPreserver = new ExistingBlockSpacingPreserver(_alignments);
        }

        public void PreserveLineBreaksBetweenStatements(TSqlFragment fragment)
        {
            // Block spacing below is handled even when this between-statements step is skipped.
            if (ShouldPreserve())
            {
                var previousStatement = _alignments.FragmentStack.PreviousStatement;
                PreserveLineBreaksBetweenFragments(previousStatement, fragment);
            }

            if (fragment.IsBlockStatement())
            {
                _blockPreserver.PreserveLineBreaksAroundBlockContents(fragment);
            }
        }

        private bool ShouldPreserve()
        {
            // Top-level statements always qualify and statements directly under an IF never do.
            // Any others qualify only when their parent also contains the previous statement.
            if (_alignments.FragmentStack.Parent == null)
            {
                return true;
            }
            if (_alignments.FragmentStack.Parent is IfStatement)
            {
                return false;
            }
            return _alignments.FragmentStack.Parent.Contains(_alignments.FragmentStack.PreviousStatement);
        }

        public void PreserveEmptyLinesWithinStatements(TSqlFragment fragment)
        {
            // Block statements are skipped here; PreserveLineBreaksBetweenStatements hands them to
            // the block preserver instead.
            if (!fragment.IsBlockStatement())
            {
                var fragmentTokens = fragment.GetAllTokens().Where(token => token.ShouldOutputToken());
                PreserveEmptyLinesBetweenTokens(fragmentTokens);
            }
        }

        public void TryPreserveLineBreaksAfterFinalStatement(TSqlFragment fragment)
        {
            var finalFragment = _alignments.FragmentStack.Script?.Batches?.Last()?.Statements?.Last();
            // Only the last statement of the script's last batch goes on.
            if (finalFragment != fragment)
            {
                return;
            }
            // Skip(LastTokenIndex) keeps the statement's own last token as the first element, so
            // the first gap measured starts from it. The end-of-file token is dropped.
            var tokens = fragment.ScriptTokenStream.Skip(fragment.LastTokenIndex).Where(token => token.TokenType != TSqlTokenType.EndOfFile);

            PreserveLineBreaksBetweenTokens(tokens);
        }

        private void PreserveLineBreaksBetweenFragments(TSqlFragment previousFragment, TSqlFragment fragment)
        {
            // Starting from the last non-comment token puts the previous statement's trailing
            // comments inside the measured run.
            var lastTokenNotOnLineCommentOfPreviousFragment = previousFragment.GetNonWhitespaceTokensReversed().FirstNonComment();
            var firstTokenOfFragment = fragment.GetNonWhitespaceTokens().FirstOrDefault();
            var tokens = TSqlTokenHelpers
                .NonWhitespaceTokensBetween(fragment.ScriptTokenStream, lastTokenNotOnLineCommentOfPreviousFragment, firstTokenOfFragment, true, true).ToList();

            PreserveLineBreaksBetweenTokens(tokens);
            EnsureStatementsArePlacedOnSeparateLines(previousFragment, tokens);
        }

        private void EnsureStatementsArePlacedOnSeparateLines(TSqlFragment previousFragment, List<TSqlParserToken> tokens)
        {
            // A previous statement ending in two semicolons on separate lines is left as it is.
            if (PreviousFragmentContainsNewLinesUsingMultipleSemicolons(previousFragment))
            {
                return;
            }
            // If the run starts and ends on one line, as in SELECT 1; SELECT 2, a single line
            // break is forced before the next statement.
            if (tokens.First().LineDifference(tokens.Last()) == 0)
            {
                _alignments.GetOrCreateAlignmentSet(tokens.Last()).SetWhitespace(1);
            }
        }

        private bool PreviousFragmentContainsNewLinesUsingMultipleSemicolons(TSqlFragment previousFragment)
        {
            var reversedTokens = previousFragment.GetNonWhitespaceTokensReversed();
            return reversedTokens.FirstNonComment().IsOfType(TSqlTokenType.Semicolon)
                   && reversedTokens.ElementAtOrDefault(1).IsOfType(TSqlTokenType.Semicolon)
                   && reversedTokens.FirstNonComment().LineDifference(reversedTokens.ElementAtOrDefault(1)) > 0;
        }

        private void PreserveEmptyLinesBetweenTokens(IEnumerable<TSqlParserToken> fragmentTokens)
        {
            var tokenArray = fragmentTokens.ToArray();
            for (var i = 1; i < tokenArray.Length; ++i)
            {
                var previousToken = tokenArray[i - 1];
                var token = tokenArray[i];
                if (token.LineDifference(previousToken) > 1)
                {
                    AddLineBreaksBetween(previousToken, token);
                }
            }
        }

        private void PreserveLineBreaksBetweenTokens(IEnumerable<TSqlParserToken> tokens)
        {
            var tokenArray = tokens.ToArray();
            for (var i = 1; i < tokenArray.Length; ++i)
            {
                var previousToken = tokenArray[i - 1];
                var token = tokenArray[i];
                AddLineBreaksBetween(previousToken, token);
            }
        }

        private void AddLineBreaksBetween(TSqlParserToken previousToken, TSqlParserToken token)
        {
            var lineDifference = token.LineDifference(previousToken);
            if (lineDifference > 0)
            {
                _alignments.GetOrCreateAlignmentSet(token).SetWhitespace(lineDifference);
            }
        }
    }
}
