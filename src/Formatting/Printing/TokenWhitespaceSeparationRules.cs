/*
 * Answers layout questions about neighbouring tokens and statements: whether a space goes between
 * two tokens, whether a line break is forced between them, and whether two consecutive statements
 * stay grouped. The space and newline decisions are ordered chains of checks in which the first
 * match wins, so moving a check changes results. Several checks read LayoutOptions for semicolons,
 * commas and units.
 */
using System.Linq;
using Format.Engine.Formatting.Helpers;

using Format.Engine.Formatting.Options;

using Microsoft.SqlServer.TransactSql.ScriptDom;


namespace Format.Engine.Formatting.Printing
{
    class TokenWhitespaceSeparationRules
    {
        LayoutOptions _options;

        public TokenWhitespaceSeparationRules(LayoutOptions options)
        {
            _options = options;
        }

        /// <summary>
        /// Example: in "a , b" the comma as current token hits CurrentTokenShouldNotHaveSpaceBefore
        /// and gets no space; between the comma and b, the space depends on
        /// SpacesAroundCommas.After. Anything no rule catches gets a space.
        /// </summary>
        public bool ShouldHaveSpaceBetween(TSqlParserToken previousToken, TSqlParserToken currentToken)
        {
            // No space at the very start, when there is no current token, or before end of file.
            if (previousToken == null || currentToken == null || currentToken.IsOfType(TSqlTokenType.EndOfFile))
            {
                return false;
            }

            // Checked first, so a semicolon set to SpaceBefore wins over the
            // no-space-before-semicolon rule below, and a single-line comment is always set apart
            // from what precedes it.
            if (CurrentTokenShouldHaveSpaceBefore(currentToken))
            {
                return true;
            }
            if (CurrentTokenShouldNotHaveSpaceBefore(currentToken))
            {
                return false;
            }
            // Existing whitespace already separates the tokens; plus and minus also appear in the
            // before-check, so they stay tight on both sides, as in a+b.
            if (PreviousTokenShouldNotHaveSpaceAfter(previousToken))
            {
                return false;
            }
            if (ShouldNotHaveSpaceBetweenPreviousAndCurrent(previousToken, currentToken))
            {
                return false;
            }
            // A number followed by a unit token, as judged by IsNumber and IsUnit, loses its space
            // only when SpaceBeforeUnits is off.
            if (previousToken.IsNumber() && currentToken.IsUnit() && !_options.SpaceBeforeUnits)
            {
                return false;
            }

            return true;
        }

        private bool CurrentTokenShouldHaveSpaceBefore(TSqlParserToken currentToken)
        {
            if (currentToken.IsOfType(TSqlTokenType.Semicolon) && _options.SemicolonWhitespace == SemicolonWhitespace.SpaceBefore)
            {
                return true;                
            }

            if (currentToken.IsOfType(TSqlTokenType.SingleLineComment))
            {
                return true;
            }
            return false;
        }

        private bool ShouldNotHaveSpaceBetweenPreviousAndCurrent(TSqlParserToken previousToken, TSqlParserToken currentToken)
        {
            // With SpacesAroundCommas.After off, the next token follows the comma directly, giving
            // a,b.
            if (previousToken.IsOfType(TSqlTokenType.Comma) && !_options.SpacesAroundCommas.After)
            {
                return true;
            }

            // Keeps a semicolon and a following WITH together as ;WITH.
            if (previousToken.IsOfType(TSqlTokenType.Semicolon) && currentToken.IsOfType(TSqlTokenType.With))
            {
                return true;
            }

            if ((previousToken.IsOfType(TSqlTokenType.LessThan) || previousToken.IsOfType(TSqlTokenType.GreaterThan)) && currentToken.IsOfType(TSqlTokenType.EqualsSign))
            {
                return true;
            }

            if (previousToken.IsOfType(TSqlTokenType.LessThan) && currentToken.IsOfType(TSqlTokenType.GreaterThan))
            {
                return true;
            }

            if (previousToken.IsOfType(TSqlTokenType.RightParenthesis) && currentToken.IsOfType(TSqlTokenType.Dot))
            {
                return true;
            }

            return false;
        }

        private static bool PreviousTokenShouldNotHaveSpaceAfter(TSqlParserToken previousToken)
        {
            return previousToken.IsOfType(TSqlTokenType.WhiteSpace)
                || previousToken.IsOfType(TSqlTokenType.Plus)
                || previousToken.IsOfType(TSqlTokenType.Minus)
                || TokenShouldNotHaveSpaceNextToIt(previousToken);
        }

        private static bool CurrentTokenShouldNotHaveSpaceBefore(TSqlParserToken currentToken)
        {
            return currentToken.IsOfType(TSqlTokenType.Comma)
                || currentToken.IsOfType(TSqlTokenType.Semicolon)
                || currentToken.IsOfType(TSqlTokenType.Plus)
                || currentToken.IsOfType(TSqlTokenType.Minus)
                || TokenShouldNotHaveSpaceNextToIt(currentToken);
        }

        /// <summary>
        /// Used by both the before and the after checks, so these tokens get no space on either
        /// side: f(x), a=b, s.t, x::y, a&lt;b.
        /// </summary>
        private static bool TokenShouldNotHaveSpaceNextToIt(TSqlParserToken token)
        {
            return token.IsOfType(TSqlTokenType.LeftParenthesis)
                || token.IsOfType(TSqlTokenType.RightParenthesis)
                || token.IsOfType(TSqlTokenType.EqualsSign)
                || token.IsOfType(TSqlTokenType.Dot)
                || token.IsOfType(TSqlTokenType.DoubleColon)
                || token.IsOfType(TSqlTokenType.GreaterThan)
                || token.IsOfType(TSqlTokenType.LessThan);
        }

        /// <summary>
        /// A GO or a single-line comment as the previous token forces a break, and these checks
        /// come before currentToken is tested for null. A single-line comment runs to the end of
        /// its line, so whatever follows must start a new line.
        /// </summary>
        public bool ShouldHaveNewLineBetween(TSqlParserToken previousToken, TSqlParserToken currentToken)
        {
            if (previousToken == null)
            {
                return false;
            }

            if (currentToken.IsOfType(TSqlTokenType.EndOfFile))
            {
                return false;
            }
            
            if (previousToken.IsOfType(TSqlTokenType.Go))
            {
                return true;
            }

            if (previousToken.IsOfType(TSqlTokenType.SingleLineComment))
            {
                return true;
            }

            if (currentToken == null)
            {
                return false;
            }
            
            if (currentToken.IsOfType(TSqlTokenType.Go))
            {
                return true;
            }

            if (currentToken.IsOfType(TSqlTokenType.Label))
            {
                return true;
            }

            // A multi-line comment forces a break only when its own text spans several lines.
            if (previousToken.IsOfType(TSqlTokenType.MultilineComment) && previousToken.Text.Contains("\n"))
            {
                return true;
            }
            
            // The NewlineBefore setting puts a semicolon on its own line.
            if (currentToken.IsOfType(TSqlTokenType.Semicolon) && _options.SemicolonWhitespace == SemicolonWhitespace.NewlineBefore)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only for the five pairs checked first: consecutive PRINT, SET variable,
        /// DECLARE variable or DROP statements, and CLOSE cursor followed by DEALLOCATE cursor.
        /// Every later branch returns false.
        /// </summary>
        public bool ShouldGroupStatementsTogether(TSqlStatement previousStatement, TSqlFragment fragment)
        {
            if (previousStatement is PrintStatement && fragment is PrintStatement)
            {
                return true;
            }

            if (previousStatement is SetVariableStatement && fragment is SetVariableStatement)
            {
                return true;
            }

            if (previousStatement is DeclareVariableStatement && fragment is DeclareVariableStatement)
            {
                return true;
            }
            
            if (previousStatement is CloseCursorStatement && fragment is DeallocateCursorStatement)
            {
                return true;
            }

            if (previousStatement is DropObjectsStatement && fragment is DropObjectsStatement)
            {
                return true;
            }

            if (fragment is IfStatement)
            {
                return false;
            }

            if (fragment.GetNonWhitespaceTokensBeforeFragment().FirstOrDefault().IsComment())
            {
                return false;
            }

            if (fragment is StatementWithCtesAndXmlNamespaces withCtes)
            {
                if (withCtes.WithCtesAndXmlNamespaces?.CommonTableExpressions.Any() == true)
                {
                    return false;
                }
            }
            return false;
        }
    }
}
