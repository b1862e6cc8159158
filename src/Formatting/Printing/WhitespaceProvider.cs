/*
 * Builds the whitespace string written before each token when formatted T-SQL is printed.
 * WhitespaceToken first counts newlines from the alignment's LinesBefore and the separation rules.
 * It then pads from the current column, or from zero after a line break, to the alignment's target
 * column using spaces, tabs or a mix, as the layout options choose. If that yields nothing, it
 * falls back to a single space when the rules or the alignment flags call for one. In tabs-only
 * mode a running offset carries over between calls, so tokens must be passed to one instance in
 * printing order.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Text;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Options;

namespace Format.Engine.Formatting.Printing
{
    class WhitespaceProvider : IWhitespaceProvider
    {
        private readonly LayoutOptions _options;
        private readonly TokenWhitespaceSeparationRules _whitespaceSeparationRules;
        /// <summary>
        /// Drift between the requested and the reachable column in tabs-only mode, carried from
        /// token to token and reset at tab stops and new lines.
        /// </summary>
        private int _tabsOnlyOffset;
        public WhitespaceProvider(LayoutOptions options)
        {
            _options = options;
            _whitespaceSeparationRules = new TokenWhitespaceSeparationRules(options);
        }

        public string WhitespaceToken(CalculatedAlignment alignment, CalculatedAlignment lastAlignment, TSqlParserToken previousToken, TSqlParserToken currentToken, int column)
        {
            var newlineCount = CalculateNewlineCount(alignment, currentToken, previousToken);

            // At end of file only trailing newlines are written, with no indentation.
            if (TSqlTokenType.EndOfFile == currentToken.TokenType)
                return NewLines(newlineCount);

            var additional = GetAdditionalOffset(alignment, column, newlineCount);

            var destinationColumn = alignment.ActualColumn + additional;

            var currentColumn = newlineCount <= 0 ? column : 0;

            var result = NewLines(newlineCount) + GenerateWhitespace(destinationColumn, currentColumn);

            // An empty result means neither a newline nor padding was needed, so the token may
            // still need one separating space.
            if (result != string.Empty)
                return result;

            var previousForcesSpace = lastAlignment != null && lastAlignment.SpaceAfter;
            if (_whitespaceSeparationRules.ShouldHaveSpaceBetween(previousToken, currentToken) || alignment.SpaceBefore || previousForcesSpace)
                return " ";

            return string.Empty;
        }

        private int GetAdditionalOffset(CalculatedAlignment alignment, int column, int newlineCount)
        {
            if (_options.SpacesOrTabs != TabBehaviour.OnlyTabs)
                return 0;

            if (alignment.TabStop || newlineCount > 0)
                _tabsOnlyOffset = 0;

            var calculatedColumn = alignment.ActualColumn + _tabsOnlyOffset;
            var numberOfSpacesInTab = _options.NumberOfSpacesInTab;

            // If no tab stop lies between the two columns, or the gap is one column, the offset
            // absorbs the difference so the token stays put. Otherwise the target is pulled back
            // to the tab stop below it. For example, with tab size 4, target 10 and column 3, the
            // offset becomes -2 and the destination becomes 8.
            if (CalculateTabs(calculatedColumn, column, numberOfSpacesInTab) == 0 || calculatedColumn - column == 1)
            {
                _tabsOnlyOffset = column - alignment.ActualColumn;
            }
            else
            {
                // We have to deduct the spaces used for padding to the tab stop (since they'll be replaced by a real tab)
                var spaces = calculatedColumn % numberOfSpacesInTab; // The number of spaces we'll need to pad by
                _tabsOnlyOffset -= spaces;
            }

            return _tabsOnlyOffset;
        }

        private int CalculateNewlineCount(CalculatedAlignment alignment, TSqlParserToken currentToken, TSqlParserToken previousToken)
        {
            var newlineCount = alignment.LinesBefore;

            if (_whitespaceSeparationRules.ShouldHaveNewLineBetween(previousToken, currentToken))
                newlineCount = Math.Max(newlineCount, 1);

            return newlineCount;
        }

        private static int CalculateTabs(int column, int lastColumn, int tabSize)
        {
            // Counts the tab stops crossed between two columns: from 3 to 10 with size 4 this
            // gives 2 - 0 = 2.
            return (column / tabSize) - (lastColumn / tabSize);
        }

        private static string NewLines(int newlineCount)
        {
            if (newlineCount < 1)
                return string.Empty;

            var sb = new StringBuilder();

            for (var i = 0; i < newlineCount; i++)
            {
                sb.Append(Environment.NewLine);
            }

            return sb.ToString();
        }

        private string GenerateWhitespace(int destinationColumn, int currentColumn)
        {
            // Nothing is emitted when already at or past the target.
            if (destinationColumn <= currentColumn) return string.Empty;

            switch (_options.SpacesOrTabs)
            {
                case TabBehaviour.OnlySpaces:
                    return new string(' ', destinationColumn - currentColumn);
                case TabBehaviour.TabsWherePossible:
                    // A one-column gap is written as a space, never as a tab.
                    if (destinationColumn - currentColumn == 1)
                        return " ";

                    var tabsize = _options.NumberOfSpacesInTab;
                    var numberOfTabs = CalculateTabs(destinationColumn, currentColumn, tabsize);

                    if (numberOfTabs <= 0)
                        return new string(' ', destinationColumn - currentColumn);

                    // We have to deduct the spaces used for padding to the tab stop (since they'll be replaced by a real tab)
                    var extraSpaces = (destinationColumn % tabsize); // The number of spaces we'll need to pad by
                    // For example, from column 3 to column 10 with size 4, two tabs reach column 8
                    // and then 10 % 4 = 2 spaces are added.
                    return new string('\t', numberOfTabs) + new string(' ', extraSpaces);
                case TabBehaviour.OnlyTabs:
                    var numberOfSpacesInTab = _options.NumberOfSpacesInTab;
                    var numberOfRequiredTabs = CalculateTabs(destinationColumn, currentColumn, numberOfSpacesInTab);

                    // A one-column gap yields nothing here, which leaves the single-space fallback
                    // in WhitespaceToken to decide.
                    if (numberOfRequiredTabs == 1 && destinationColumn - currentColumn == 1)
                        return string.Empty;

                    return new string('\t', numberOfRequiredTabs);
                default:
                    // Any TabBehaviour value not handled above stops printing with an exception.
                    throw new Exception(string.Format("Cannot calculate space for TabBehaviour: {0}", _options.SpacesOrTabs));
            }
        }
    }
}
