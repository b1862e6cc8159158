/*
 * Sets how many line breaks go before each statement, collapsing the source gap to the configured
 * count of empty lines while keeping comments beside the statement they belong to.
 * CollapseLineBreaksBetweenStatements reads the FragmentStack state on the shared AlignmentSets:
 * batch position, block position and previous statement. From that it takes one of three paths:
 * the first statement of a later batch, a statement with no previous statement, or a statement
 * that directly follows another. Results are stored as whitespace counts on alignment sets for
 * tokens or fragments.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.Printing;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Helpers
{
    class ExistingSpacingCollapser
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly TokenWhitespaceSeparationRules _tokenWhitespaceSeparationRules;

        public ExistingSpacingCollapser(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _tokenWhitespaceSeparationRules = new TokenWhitespaceSeparationRules(_options);
        }

        public void CollapseLineBreaksBetweenStatements(TSqlFragment fragment)
        {
            // When a later batch's first statement has comments between it and GO, the gap after
            // GO is limited first. The statement then keeps its own original gap, capped at two
            // lines.
            if (ShouldAttachCommentToFirstStatementOfBatch(fragment))
            {
                var batchSeparator = fragment.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.Go);
                CollapseGapBetweenBatchSeparatorAndComment(fragment, batchSeparator);
                var lastTokenBeforeFragment = fragment.GetNonWhitespaceTokensBeforeFragment().FirstOrDefault();
                var firstTokenInFragment = fragment.GetNonWhitespaceTokens().FirstOrDefault();
                // For example, a statement four lines below the token before it gives 4, which is
                // clamped to 2.
                var linesBetween = firstTokenInFragment.LineDifference(lastTokenBeforeFragment).Clamp(0, 2);
                _alignments.GetOrCreateAlignmentSet(firstTokenInFragment).SetWhitespace(linesBetween);
                return;
            }

            var previousStatement = _alignments.FragmentStack.PreviousStatement;
            if (previousStatement == null)
            {
                var firstTokenBeforeFragment = fragment.GetNonWhitespaceTokensBeforeFragment().FirstOrDefault();
                // With no previous statement, the original gap (capped at two) is kept only when
                // some token precedes the fragment and the fragment is not the first statement in
                // its block.
                if (firstTokenBeforeFragment != null && !_alignments.FragmentStack.IsFirstStatementInBlock)
                {
                    var firstTokenInFragment = fragment.GetNonWhitespaceTokens().FirstOrDefault();
                    var linesBetween = firstTokenInFragment.LineDifference(firstTokenBeforeFragment).Clamp(0, 2);
                    _alignments.GetOrCreateAlignmentSet(firstTokenInFragment).SetWhitespace(linesBetween);
                }
                return;
            }

            var lastTokenOfPreviousStatement = previousStatement.GetNonWhitespaceTokensReversed().FirstOrDefault();
            TSqlParserToken previousToken;
            // For a CTE statement preceded by two semicolons, the nearest semicolon is skipped so
            // the comparison below reaches the previous statement's own last token.
            if (IsCteWithDoubleSemicolon(fragment))
            {
                previousToken = fragment.GetNonWhitespaceTokensBeforeFragment().ElementAtOrDefault(1);
            }
            else
            {
                previousToken = fragment.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();
            }
            // Collapsing happens only when nothing but comments separates the two statements;
            // otherwise no spacing is set.
            if (lastTokenOfPreviousStatement == previousToken)
            {
                CollapseGapBetweenFragments(fragment, previousStatement, lastTokenOfPreviousStatement);
            }
        }

        private void CollapseGapBetweenFragments(TSqlFragment fragment, TSqlStatement previousStatement, TSqlParserToken lastTokenOfPreviousStatement)
        {
            // Line breaks equal empty lines plus one, so a NumberOfEmptyLinesBetweenStatements of
            // 1 gives 2. Labels and grouped statements get a single break.
            int numberOfLinesBetweenStatements = _options.NumberOfEmptyLinesBetweenStatements + 1;
            if (previousStatement is LabelStatement)
            {
                numberOfLinesBetweenStatements = 1;
            }

            if (_tokenWhitespaceSeparationRules.ShouldGroupStatementsTogether(previousStatement, fragment))
            {
                numberOfLinesBetweenStatements = 1;
            }

            // This holds the nearest non-whitespace token before the fragment, which may be a
            // comment.
            var firstTokenOfFragment = fragment.GetNonWhitespaceTokensBeforeFragment().FirstOrDefault();
            var existingTokensBetweenStatements = TSqlTokenHelpers.NonWhitespaceTokensBetween(fragment.ScriptTokenStream, lastTokenOfPreviousStatement, firstTokenOfFragment, false, true).ToList();
            // A standalone comment before the statement takes the gap, set on the first token
            // after the previous statement, so the comment stays next to the statement it
            // precedes. A single trailing comment on the previous statement's line is instead
            // treated as part of that statement.
            if (firstTokenOfFragment.IsComment() && !IsCommentAttachedToPreviousStatement(previousStatement, existingTokensBetweenStatements, lastTokenOfPreviousStatement))
            {
                var lastTokenOfPreviousStatementFinal = previousStatement.GetNonWhitespaceTokensAfterFragment().FirstOrDefault();
                _alignments.GetOrCreateAlignmentSet(lastTokenOfPreviousStatementFinal).SetWhitespace(numberOfLinesBetweenStatements);
            }
            else
            {
                {
                    _alignments.GetOrCreateAlignmentSet(fragment).SetWhitespace(numberOfLinesBetweenStatements);
                }
            }
        }

        private bool ShouldAttachCommentToFirstStatementOfBatch(TSqlFragment fragment)
        {
            if (_alignments.FragmentStack.IsFirstBatch || !_alignments.FragmentStack.IsFirstStatementInBatch)
            {
                return false;
            }
            var previousStatement = _alignments.FragmentStack.PreviousStatement;
            var batchSeparator = fragment.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.Go);
            var lastTokenOfPreviousStatement = fragment.GetNonWhitespaceTokensBeforeFragment().FirstOrDefault();
            var tokensBetween = TSqlTokenHelpers.NonWhitespaceTokensBetween(fragment.ScriptTokenStream, batchSeparator, lastTokenOfPreviousStatement, false, true).ToList();
            // Returns true when something sits between GO and the statement and it is not a single
            // comment on GO's own line.
            if (tokensBetween.Any() && !IsCommentAttachedToPreviousStatement(previousStatement, tokensBetween, batchSeparator))
            {
                return true;
            }
            return false;
        }

        private void CollapseGapBetweenBatchSeparatorAndComment(TSqlFragment fragment, TSqlParserToken batchSeparator)
        {
            var tokenFollowingSeparator = fragment.GetNonWhitespaceTokensAfterToken(batchSeparator).FirstOrDefault();
            // For example, with one empty line allowed, a comment five lines after GO gives 5,
            // which is clamped to 2. A comment on GO's own line is pushed down to at least 1.
            var linesBetween = tokenFollowingSeparator.LineDifference(batchSeparator).Clamp(1, _options.NumberOfEmptyLinesBetweenStatements + 1);
            _alignments.GetOrCreateAlignmentSet(tokenFollowingSeparator).SetWhitespace(linesBetween);
        }

        private static bool IsCommentAttachedToPreviousStatement(TSqlStatement previousStatement, IList<TSqlParserToken> tokens, TSqlParserToken lastTokenOfPreviousStatement)
        {
            // A comment counts as attached only when it is the single token in the gap and sits on
            // the same line as the given token, such as a trailing comment after a semicolon.
            return previousStatement != null
                   && tokens.All(token => token.IsComment())
                   && tokens.Count == 1
                   && lastTokenOfPreviousStatement.Line == tokens[0].Line;
        }

        private static bool IsCteWithDoubleSemicolon(TSqlFragment fragment)
        {
            // Only statements with at least one CTE qualify, and both of the two nearest tokens
            // before the statement must be semicolons.
            if (fragment is StatementWithCtesAndXmlNamespaces with && with.WithCtesAndXmlNamespaces?.CommonTableExpressions.Any() == true)
            {
                var firstToken = fragment.GetNonWhitespaceTokensBeforeFragment().FirstOrDefault().IfOfType(TSqlTokenType.Semicolon);
                var secondToken = fragment.GetNonWhitespaceTokensBeforeFragment().ElementAtOrDefault(1).IfOfType(TSqlTokenType.Semicolon);

                return firstToken != null && secondToken != null;
            }
            return false;
        }
    }
}
