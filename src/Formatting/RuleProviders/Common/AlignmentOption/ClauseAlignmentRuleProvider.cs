/*
 * Aligns a clause's token range to its statement according to a clause alignment mode. The
 * constructor takes the mode from the options unless one is passed in. The factories use that
 * parameter to force statement alignment for functions and procedures, and to choose Tabbed or
 * statement alignment for DDL from IndentDdlClauses.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;

namespace Format.Engine.Formatting.RuleProviders.Common.AlignmentOption
{
    internal class ClauseAlignmentRuleProvider
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignment _clauseAlignment;
        private readonly LayoutOptions _options;

        public ClauseAlignmentRuleProvider(AlignmentSets alignments, LayoutOptions options, ClauseAlignment? clauseAlignment = null)
        {
            _alignments = alignments;
            _options = options;
            // An explicit mode overrides options.ClauseAlignment.
            _clauseAlignment = clauseAlignment ?? options.ClauseAlignment;
        }

        public static ClauseAlignmentRuleProvider ForFunctionProcedureStatement(AlignmentSets alignments, LayoutOptions options)
        {
            return new ClauseAlignmentRuleProvider(alignments, options, ClauseAlignment.ToStatement);
        }

        public static ClauseAlignmentRuleProvider ForDdlStatement(AlignmentSets alignments, LayoutOptions options)
        {
            var alignmentType = options.IndentDdlClauses ? ClauseAlignment.Tabbed : ClauseAlignment.ToStatement;
            return new ClauseAlignmentRuleProvider(alignments, options, alignmentType);
        }

        public void AlignTo(TokenRange tokenRange, TSqlParserToken statementToken, TSqlParserToken firstListItemToken = null)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(tokenRange);
            switch (_clauseAlignment)
            {
                case ClauseAlignment.ToStatement:
                case ClauseAlignment.RightAlignedToStatement:
                    // Both statement modes share this path. AsAlignmentType maps the mode to a
                    // left or right alignment, and the offset is cleared.
                    alignmentSet.SetRelativeAlignment(statementToken, _clauseAlignment.AsAlignmentType());
                    alignmentSet.WithNoOffset();
                    break;
                case ClauseAlignment.AsPartOfList:
                    // Falls back to the statement token when no list item is given.
                    alignmentSet.SetRelativeAlignment(firstListItemToken ?? statementToken, AlignmentType.LeftAligned);
                    break;
                case ClauseAlignment.Tabbed:
                    alignmentSet.SetRelativeAlignment(statementToken, AlignmentType.LeftAligned);
                    alignmentSet.IndentByTab(_options);
                    break;
            }
        }
        
        public void AlignAfterFirstToken(TSqlFragment fragment)
        {
            // Fragments with fewer than two non-whitespace tokens get no clause alignment.
            var secondTokenInFragment = fragment.GetNonWhitespaceTokens().ElementAtOrDefault(1);
            if (secondTokenInFragment == null)
            {
                return;
            }

            var lastTokenInFragment = fragment.GetNonWhitespaceTokensReversed().FirstNonComment();
            // This is the fragment's own first non-comment token, and it acts as the statement
            // token. For "CREATE TABLE T (...)", the range TABLE through ")" is aligned relative
            // to CREATE.
            var firstTokenAfterFragment = fragment.GetNonWhitespaceTokens().FirstNonComment();
            AlignTo(new TokenRange(secondTokenInFragment, lastTokenInFragment), firstTokenAfterFragment);
        }
    }
}
