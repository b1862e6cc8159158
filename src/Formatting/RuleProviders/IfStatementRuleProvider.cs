/*
 * Lays out IF/ELSE statements. Short branches may collapse onto one line. A parenthesised
 * predicate collapses the way a subquery would. Each branch that is not a block is put on its own
 * line and, when IndentBlockContents is on, indented one tab from the keyword it belongs to. The
 * ELSE keyword becomes a clause break, and ELSE IF chains are anchored on ELSE.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class IfStatementRuleProvider : IRuleProvider<IfStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public IfStatementRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(IfStatement ifStatement)
        {
            if (_options.CollapseShortControlFlowStatements)
            {
                CollapseIfStatement(ifStatement);
            }

            if (ifStatement.Predicate is BooleanParenthesisExpression)
            {
                _alignments.GetOrCreateAlignmentSet(ifStatement.Predicate).SetCollapseForSubquery(_options);
            }

            // If this IF directly follows ELSE, the ELSE token becomes the anchor, so the body of
            // "ELSE IF ..." indents from ELSE. Otherwise the statement's own first token, IF, is
            // used.
            var ifKeyword = ifStatement.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Else);
            if (ifKeyword == null) ifKeyword = ifStatement.GetNonWhitespaceTokens().FirstNonComment();

            BreakBeforeAndIndentStatement(ifStatement.ThenStatement, ifKeyword);

            if (ifStatement.ElseStatement != null)
            {
                var elseKeyWord = ifStatement.ElseStatement.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Else);

                _alignments.GetOrCreateAlignmentSet(ifStatement).AddBreakRuleForClauses().BreakOn(elseKeyWord);

                // An ELSE followed by another IF gets no break or indent here. When this method
                // handles that nested IF, it picks up ELSE as its anchor instead.
                if (!(ifStatement.ElseStatement is IfStatement))
                {
                    BreakBeforeAndIndentStatement(ifStatement.ElseStatement, elseKeyWord);
                }
            }
        }

        private void CollapseIfStatement(IfStatement ifStatement)
        {
            // The collapsed span runs from the IF token through the end of the THEN branch. It
            // stays on one line only if it fits within CollapseIfShortControlFlowCharacterCount
            // characters.
            var thenStatementFragment = ifStatement.ThenStatement.AsFakeFragmentWithStart(TSqlTokenType.If);
            _alignments.GetOrCreateAlignmentSet(thenStatementFragment).SetCollapse(_options.CollapseIfShortControlFlowCharacterCount, false);

            if (ifStatement.ElseStatement != null)
            {
                // The ELSE branch is measured on its own, from ELSE to its end. One branch can
                // therefore collapse while the other breaks.
                var elseStatementFragment = ifStatement.ElseStatement.AsFakeFragmentWithStart(TSqlTokenType.Else);
                _alignments.GetOrCreateAlignmentSet(elseStatementFragment).SetCollapse(_options.CollapseIfShortControlFlowCharacterCount, false);
            }
        }

        private void BreakBeforeAndIndentStatement(TSqlFragment statement, TSqlParserToken alignmentToken)
        {
            // Statements that IsBlockStatement reports as blocks get no break or indent here.
            if (!statement.IsBlockStatement())
            {
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(statement);
                // The break rule puts the branch's first token on a new line.
                alignmentSet.AddBreakRuleForClauses().BreakOn(statement);

                if (_options.IndentBlockContents)
                {
                    // Indentation is taken relative to the given keyword (IF or ELSE), so the
                    // branch sits one tab in from that keyword rather than from the margin.
                    alignmentSet.SetRelativeAlignment(alignmentToken, AlignmentType.LeftAligned);
                    alignmentSet.IndentByTab(_options);
                }
            }
        }
    }
}
