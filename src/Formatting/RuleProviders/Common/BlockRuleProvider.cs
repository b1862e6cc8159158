/*
 * Sets line-break, indentation and whitespace rules for a block: its begin token, its contents and
 * its end token. Both public methods share one implementation and differ only in forcing the begin
 * token onto a new line. Decisions depend on LayoutOptions and on the FragmentStack held by
 * AlignmentSets, which must already contain the block's parents when a method is called.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders.Common
{
    internal class BlockRuleProvider
    {
        private readonly AlignmentSets _alignments;

        private readonly LayoutOptions _options;

        public BlockRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void AlignBlock(TokenRange blockTokenRange, TokenRange contentsRange,
            TSqlParserToken beginToken, TSqlParserToken endToken)
        {
            AlignBlock(blockTokenRange, contentsRange, beginToken, endToken, false);
        }

        public void AlignBlockOnNewLine(TokenRange blockTokenRange, TokenRange contentsRange,
            TSqlParserToken beginToken, TSqlParserToken endToken)
        {
            AlignBlock(blockTokenRange, contentsRange, beginToken, endToken, true);
        }

        private void AlignBlock(TokenRange blockTokenRange, TokenRange contentsRange, 
            TSqlParserToken beginToken, TSqlParserToken endToken, bool shouldAlwaysBeOnNewLine)
        {
            // A block whose parent is a block statement counts as nested: it always breaks before
            // the begin token and never gets the keyword indentation below.
            var isNestedBlock = _alignments.FragmentStack.Parent.IsBlockStatement();

            var shouldBeOnNewLine = _options.PlaceBeginOnNewLine || shouldAlwaysBeOnNewLine || isNestedBlock || _alignments.FragmentStack.IsTopLevelStatement;

            if (shouldBeOnNewLine)
            {
                _alignments.GetOrCreateAlignmentSet(blockTokenRange).AddBreakRuleForClauses()
                    .BreakOn(beginToken);
            }
            // With BEGIN on its own line and keyword indenting on, the whole block is indented one
            // tab from the enclosing statement's first token; with no enclosing statement nothing
            // is indented.
            if (_options.PlaceBeginOnNewLine && !isNestedBlock && _options.IndentBeginEndKeywords)
            {
                var parentAlignmentToken = GetParentAlignmentToken();
                if (parentAlignmentToken != null)
                {
                    var blockSet = _alignments.GetOrCreateAlignmentSet(blockTokenRange);
                    blockSet.SetRelativeAlignment(parentAlignmentToken, AlignmentType.LeftAligned);
                    blockSet.IndentByTab(_options);
                }
            }
            
            if (contentsRange != null)
            {
                var contentsSet = _alignments.GetOrCreateAlignmentSet(contentsRange);
                // Contents and end token get the same whitespace setting.
                contentsSet.SetWhitespace(1, false, false, false);
                if (_options.IndentBlockContents)
                {
                    // Indentation base is the begin token when it starts a line, otherwise the
                    // nearest enclosing statement's first token.
                    if (shouldBeOnNewLine)
                    {
                        contentsSet.SetRelativeAlignment(beginToken, AlignmentType.LeftAligned);
                        contentsSet.IndentByTab(_options);
                    }
                    else
                    {
                        var parentAlignmentToken = GetParentAlignmentToken();
                        if (parentAlignmentToken != null)
                        {
                            contentsSet.SetRelativeAlignment(parentAlignmentToken, AlignmentType.LeftAligned);
                            contentsSet.IndentByTab(_options);
                        }
                    }
                }
            }

            _alignments.GetOrCreateAlignmentSet(endToken).SetWhitespace(1, false, false, false);
        }

        private TSqlParserToken GetParentAlignmentToken()
        {
            // Returns the first non-comment token of the nearest enclosing TSqlStatement, or null
            // when there is none, which callers take as no indentation.
            var parentStatement = _alignments.FragmentStack.FirstParentOfType<TSqlStatement>();
            return parentStatement?.GetNonWhitespaceTokens().FirstNonComment();
        }
    }
}
