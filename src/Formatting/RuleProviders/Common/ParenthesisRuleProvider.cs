/*
 * Turns layout options into spacing, line-break and alignment rules for one pair of parentheses,
 * and records them in a shared AlignmentSets collection. The constructor settles each setting
 * once: an explicit argument wins, and otherwise the value comes from LayoutOptions, with a
 * ParenthesisLayout converted into the opening break type, the opening alignment, and the
 * placement and alignment of the closing parenthesis. Each public AlignTo overload finds the
 * parenthesis tokens, the content range and a fragment used for neighbouring-token lookups. It
 * then hands these to the private AlignTo, which applies collapsing, then the opening-parenthesis
 * rules, then the closing-parenthesis rules. Static factories preset instances for function calls,
 * CREATE/ALTER statements, INSERT lists and contexts that must not break.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.Alignment;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;

namespace Format.Engine.Formatting.RuleProviders.Common
{
    internal class ParenthesisRuleProvider
    {
        /// <summary>
        /// A comma just before the opening parenthesis removes the space before it and, when commas
        /// lead list items, also skips the opening break rule.
        /// </summary>
        private static readonly TSqlTokenType[] s_InterestingPreceedingTokenTypes = { TSqlTokenType.Comma };
        /// <summary>
        /// Any of these tokens straight after the closing parenthesis removes the space that would
        /// otherwise follow it, so "(a)," and "(a);" stay tight.
        /// </summary>
        private static readonly TSqlTokenType[] s_IntestingTrailingTokenTypes =
        {
            TSqlTokenType.Comma, TSqlTokenType.RightParenthesis, TSqlTokenType.Semicolon
        };

        /// <summary>
        /// Shared with other providers; rules go into sets keyed by a token or a token range, and
        /// GetOrCreate calls with the same key add to one set.
        /// </summary>
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignment _openingParenthesisAlignment;
        private readonly LayoutOptions _options;
        private readonly BeforeAndAfter _spacesAroundOption;
        private readonly BeforeAndAfter _spacesWithinOption;
        private readonly bool _suppressLineBreaks;
        /// <summary>
        /// When true, the opening parenthesis gets no ClauseAlignmentRuleProvider alignment;
        /// WithinList uses this.
        /// </summary>
        private readonly bool _suppressOpeningParenthesesAlignment;

        /// <summary>
        /// Serves as the default break type for every AlignTo overload; only the list overload lets
        /// a caller override it per call.
        /// </summary>
        public BreakType OpeningParenthesisBreakType { get; }
        public bool PlaceClosingParenthesisOnNewLine { get; }
        public ClosingParenthesisAlignment ClosingParenthesisAlignment { get; }

        /// <summary>
        /// Every nullable argument left null falls back to options. An explicit value beats the
        /// layout, so NoBreaking's BreakType.Never replaces the layout's break type while the other
        /// three values still come from options.ParenthesisLayout.
        /// </summary>
        public ParenthesisRuleProvider(AlignmentSets alignments, LayoutOptions options,
            BeforeAndAfter spacesAroundOption = null, BeforeAndAfter spacesWithinOption = null,
            BreakType? openingParenthesisBreakType = null, ClauseAlignment? openingParenthesisAlignment = null,
            bool? placeClosingParenthesisOnNewLine = null,
            ClosingParenthesisAlignment? closingParenthesisAlignment = null,
            bool suppressLineBreaks = false,
            bool suppressOpeningParenthesisAlignment = false,
            ParenthesisLayout? parenthesisLayout = null)
        {
            _alignments = alignments;
            _options = options;

            // This layout feeds only the four converter-derived values; the spacing options come
            // from options directly.
            var layout = parenthesisLayout ?? options.ParenthesisLayout;

            OpeningParenthesisBreakType = openingParenthesisBreakType
                                          ?? ParenthesisLayoutConverter.OpeningParenthesisBreakType(layout);
            _spacesAroundOption = spacesAroundOption ?? options.SpacesAroundParentheses;
            _spacesWithinOption = spacesWithinOption ?? options.SpacesAroundParenthesesContents;
            _openingParenthesisAlignment = openingParenthesisAlignment
                                           ?? ParenthesisLayoutConverter.OpeningParenthesisAlignment(layout);
            PlaceClosingParenthesisOnNewLine = placeClosingParenthesisOnNewLine ??
                                               ParenthesisLayoutConverter.PlaceClosingParenthesisOnNewLine(layout);
            ClosingParenthesisAlignment = closingParenthesisAlignment
                                          ?? ParenthesisLayoutConverter.ClosingParenthesisAlignment(layout);

            _suppressLineBreaks = suppressLineBreaks;
            _suppressOpeningParenthesesAlignment = suppressOpeningParenthesisAlignment;
        }

        /// <summary>
        /// The fragment's surrounding parentheses bound the rules, its token range is the contents,
        /// and it also serves as the fragment for token lookups.
        /// </summary>
        public void AlignTo(TSqlFragment fragment, TSqlParserToken clauseToken)
        {
            var parentheses = fragment.SurroundingParentheses();
            AlignTo(clauseToken, parentheses.Start, parentheses.End, fragment.AsTokenRange(), fragment,
                OpeningParenthesisBreakType);
        }

        /// <summary>
        /// The first fragment serves for token lookups, so an empty list makes Enumerable.First
        /// throw.
        /// </summary>
        public void AlignTo<TFragment>(IList<TFragment> fragments, TSqlParserToken clauseToken,
            BreakType? openingParenthesisBreakType = null) where TFragment : TSqlFragment
        {
            var parentheses = fragments.SurroundingParentheses();
            AlignTo(clauseToken, parentheses.Start, parentheses.End, fragments.AsTokenRange(), fragments.First(),
                openingParenthesisBreakType ?? OpeningParenthesisBreakType);
        }

        public void AlignTo<TFragment>(TSqlParserToken opening, TSqlParserToken closing, IList<TFragment> fragments,
            TSqlFragment parent, TSqlParserToken clauseToken) where TFragment : TSqlFragment
        {
            AlignTo(clauseToken, opening, closing, fragments.AsTokenRange(), parent, OpeningParenthesisBreakType);
        }

        public void AlignTo(TSqlParserToken opening, TSqlParserToken closing, TSqlFragment fragment,
            TSqlParserToken clauseToken)
        {
            AlignTo(clauseToken, opening, closing, fragment.AsTokenRange(), fragment, OpeningParenthesisBreakType);
        }

        /// <summary>
        /// Collapse and the opening break rule both go into the set keyed by the range from opening
        /// to closing parenthesis. The closing parenthesis adds its own break to that set later.
        /// </summary>
        private void AlignTo(TSqlParserToken clauseToken, TSqlParserToken openingParenthesis,
            TSqlParserToken closingParenthesis,
            TokenRange contentsRange, TSqlFragment donorFragment, BreakType openingParenthesisBreakType)
        {
            CollapseParenthesesIfShort(openingParenthesis, closingParenthesis);
            AlignOpeningParenthesis(clauseToken, openingParenthesis, closingParenthesis, contentsRange, donorFragment,
                openingParenthesisBreakType);
            AlignClosingParenthesis(clauseToken, openingParenthesis, closingParenthesis, contentsRange,
                donorFragment);
        }

        private void CollapseParenthesesIfShort(TSqlParserToken openingParenthesis, TSqlParserToken closingParenthesis)
        {
            var tokensRange = new TokenRange(openingParenthesis, closingParenthesis);
            // The set covers both parentheses, and the configured character count is passed as the
            // collapse threshold.
            if (_options.CollapseShortParenthesesContents)
            {
                _alignments.GetOrCreateAlignmentSet(tokensRange)
                    .SetCollapse(_options.CollapseIfShortParenthesesContentsCharacterCount);
            }
        }

        private void AlignOpeningParenthesis(TSqlParserToken clauseToken, TSqlParserToken openingParenthesis,
            TSqlParserToken closingParenthesis, TokenRange contentsRange,
            TSqlFragment donorFragment, BreakType openingParenthesisBreakType)
        {
            // Holds the first non-comment token before the opening parenthesis, or null unless
            // that token is a comma.
            var interestingLeadingToken = donorFragment.GetNonWhitespaceTokensBeforeToken(
                    openingParenthesis)
                .FirstNonComment()
                .IfOfType(s_InterestingPreceedingTokenTypes);

            // FunctionCall, NoBreaking and WithinList all set this, so their parentheses never get
            // an opening break rule.
            if (!_suppressLineBreaks)
            {
                BreakOpeningParenthesis(interestingLeadingToken, openingParenthesis, closingParenthesis,
                    openingParenthesisBreakType);
            }

            var spaceWithinOpening = _spacesWithinOption.Before;
            // For "()" the option decides on its own. Any value other than false turns the inner
            // space on, even when the contents setting is off.
            if (contentsRange == TokenRange.Empty)
            {
                if (_options.SpaceInsideEmptyParentheses == false)
                    spaceWithinOpening = false;
                else
                    spaceWithinOpening = true;
            }

            // We don't want additional space after a unary operator (the only operators that can
            // follow an opening bracket)
            var nextToken = donorFragment.GetNonWhitespaceTokensAfterToken(openingParenthesis).FirstNonComment()
                .IfOfType(TSqlTokenType.Plus, TSqlTokenType.Minus, TSqlTokenType.Tilde);

            // For example, "(-1)" keeps no space between "(" and "-", overriding both the contents
            // setting and the empty-parentheses case.
            if (nextToken != null)
            {
                spaceWithinOpening = false;
            }

            // The outer space comes before the parenthesis and needs both the option and no
            // leading comma, so ", (" gets nothing from this rule. The inner space follows the
            // parenthesis.
            _alignments.GetOrCreateAlignmentSet(
                    openingParenthesis)
                .SetWhitespace(0, _spacesAroundOption.Before && (interestingLeadingToken == null), spaceWithinOpening);

            // Aligns the opening parenthesis to the clause token in the way set by the layout or
            // the explicit constructor argument.
            if (!_suppressOpeningParenthesesAlignment)
            {
                var openingParenthesisAlignmentRuleProvider = new ClauseAlignmentRuleProvider(_alignments, _options,
                    _openingParenthesisAlignment);
                openingParenthesisAlignmentRuleProvider.AlignTo(openingParenthesis, clauseToken, null);
            }
        }

        /// <summary>
        /// Breaks at the opening parenthesis with the chosen break type. The rule is left out only
        /// when a comma precedes the parenthesis and commas are placed before list items.
        /// </summary>
        private void BreakOpeningParenthesis(TSqlParserToken interestingLeadingToken,
            TSqlParserToken openingParenthesis, TSqlParserToken closingParenthesis,
            BreakType openingParenthesisBreakType)
        {
            if (interestingLeadingToken == null || !_options.PlaceCommasBeforeListItems)
            {
                _alignments.GetOrCreateAlignmentSet(new TokenRange(openingParenthesis, closingParenthesis))
                    .AddBreakRule(openingParenthesisBreakType, "ParenthesesFormatter_OpeningParenthesis",
                        0).BreakOn(openingParenthesis);
            }
        }

        private void AlignClosingParenthesis(TSqlParserToken clauseToken, TSqlParserToken openingParenthesis,
            TSqlParserToken closingParenthesis,
            TokenRange contentsRange, TSqlFragment donorFragment)
        {
            // Holds the first non-comment token after the closing parenthesis, or null unless it
            // is a comma, a closing parenthesis or a semicolon.
            var interestingTrailingToken = donorFragment.GetNonWhitespaceTokensAfterToken(
                    closingParenthesis)
                .FirstNonComment()
                .IfOfType(s_IntestingTrailingTokenTypes);

            var spaceWithinClosing = _spacesWithinOption.After;

            // Unlike the opening side, empty contents only turn the inner space off when the
            // option is false; otherwise the contents setting still applies.
            if (contentsRange == TokenRange.Empty && _options.SpaceInsideEmptyParentheses == false)
            {
                spaceWithinClosing = false;
            }

            // If the token is whitespace (a tab is lexed as whitespace) do not add the additional
            // space before the parenthesis
            var prevToken = donorFragment.GetNonWhitespaceTokensBeforeToken(closingParenthesis).FirstNonComment()
                .IfOfType(TSqlTokenType.WhiteSpace);

            // A preceding whitespace token would already give the gap, so no inner space would be
            // added before the bracket; the lookup above skips whitespace, so this never applies.
            if (prevToken != null)
            {
                spaceWithinClosing = false;
            }

            // This set is keyed by the closing token alone, separate from the range set that holds
            // break rules.
            var set = _alignments.GetOrCreateAlignmentSet(closingParenthesis);
            set.SetWhitespace(0, spaceWithinClosing, _spacesAroundOption.After && (interestingTrailingToken == null));

            // When the closing parenthesis stays on the contents' line, it gets no relative
            // alignment and no break rule.
            if (PlaceClosingParenthesisOnNewLine)
            {
                switch (ClosingParenthesisAlignment)
                {
                    // Lines the closing parenthesis up with the start of the clause token.
                    case ClosingParenthesisAlignment.ToClause:
                        set.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
                        break;
                    // Lines the closing parenthesis up under its opening parenthesis.
                    case ClosingParenthesisAlignment.ToOpeningBracket:
                        set.SetRelativeAlignment(openingParenthesis, AlignmentType.LeftAligned);
                        break;
                    // Aligns to the clause token as for ToClause, then indents one tab further.
                    case ClosingParenthesisAlignment.Tabbed:
                        set.SetRelativeAlignment(clauseToken, AlignmentType.LeftAligned);
                        set.IndentByTab(_options);
                        break;
                }

                // Runs for any alignment value, including ones the switch does not handle.
                BreakClosingParenthesis(contentsRange, openingParenthesis, closingParenthesis);
            }
        }

        /// <summary>
        /// Adds a ChopIfMultipleLines break at the closing parenthesis to the range set. Empty
        /// contents get no break, so "()" is never split.
        /// </summary>
        private void BreakClosingParenthesis(TokenRange contentsRange, TSqlParserToken openingParenthesis,
            TSqlParserToken closingParenthesis)
        {
            if (contentsRange != TokenRange.Empty)
            {
                _alignments.GetOrCreateAlignmentSet(new TokenRange(openingParenthesis, closingParenthesis))
                    .AddBreakRule(BreakType.ChopIfMultipleLines, null).BreakOn(closingParenthesis);
            }
        }

        /// <summary>
        /// The spacing arguments match the defaults, so in effect only the layout changes, to
        /// CreateAlterParenthesisLayout.
        /// </summary>
        public static ParenthesisRuleProvider ForCreateAlterStatement(AlignmentSets alignments,
            LayoutOptions options)
        {
            return new ParenthesisRuleProvider(
                alignments,
                options,
                options.SpacesAroundParentheses,
                options.SpacesAroundParenthesesContents,
                parenthesisLayout: options.CreateAlterParenthesisLayout);
        }

        /// <summary>
        /// Uses the function-call spacing options and never adds an opening break, though opening
        /// alignment and closing-line placement still follow the default layout.
        /// </summary>
        public static ParenthesisRuleProvider FunctionCall(AlignmentSets alignments, LayoutOptions options)
        {
            return new ParenthesisRuleProvider(
                alignments,
                options,
                options.SpacesAroundFunctionCalls,
                options.SpacesAroundFunctionCallArguments,
                suppressLineBreaks: true);
        }

        /// <summary>
        /// Because suppressLineBreaks is also set, the BreakType.Never value never reaches a break
        /// rule; it only becomes the default for callers that read OpeningParenthesisBreakType.
        /// </summary>
        public static ParenthesisRuleProvider NoBreaking(AlignmentSets alignments, LayoutOptions options)
        {
            return new ParenthesisRuleProvider(alignments, options, openingParenthesisBreakType: BreakType.Never,
                suppressLineBreaks: true);
        }

        /// <summary>
        /// Gives no opening break and no opening alignment; spacing and closing-parenthesis
        /// handling still follow the defaults.
        /// </summary>
        public static ParenthesisRuleProvider WithinList(AlignmentSets alignments, LayoutOptions options)
        {
            return new ParenthesisRuleProvider(alignments, options, suppressOpeningParenthesisAlignment: true,
                suppressLineBreaks: true);
        }

        /// <summary>
        /// Only the layout differs from the default, taken from the INSERT column-list setting.
        /// </summary>
        public static ParenthesisRuleProvider ForInsertColumnList(AlignmentSets alignments, LayoutOptions options)
        {
            return new ParenthesisRuleProvider(alignments, options,
                parenthesisLayout: options.InsertColumnListParenthesisLayout);
        }

        /// <summary>
        /// Only the layout differs from the default, taken from the INSERT VALUES setting.
        /// </summary>
        public static ParenthesisRuleProvider ForInsertValues(AlignmentSets alignments, LayoutOptions options)
        {
            return new ParenthesisRuleProvider(alignments, options,
                parenthesisLayout: options.InsertValuesListParenthesisLayout);
        }
    }
}
