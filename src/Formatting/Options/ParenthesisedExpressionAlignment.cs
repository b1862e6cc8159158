using System;

namespace Format.Engine.Formatting.Options
{
    /// "Parenthesized Expression Alignment" for the below enum mappings
    // ReSharper disable once UnusedType.Global
    [Obsolete]
    public enum ParenthesisedExpressionAlignment
    {
        /// <summary>
        /// Aligns tokens in their own lines with the first line of the expression according to the following tokens:         
        /// Closing Parenthesis Alignment to Open-parenthesis
        /// Closing Parenthesis Alignment to Start of Statement
        /// Tabbed Closing Parentheses
        /// </summary>
        ToStartOfOpeningBracket = 1,
        /// <summary>
        /// Aligns tokens in their own lines with the first line of the expression according to the following tokens:         
        /// Closing Parenthesis Alignment to Contents
        /// Closing Parenthesis Alignment to Open-parenthesis
        /// Tabbed Open-parenthesis
        /// </summary>
        ToEndOfOpeningBracket = 2,
        /// <summary>
        /// Aligns tokens in their own lines with the begining of the statement according to the following tokens: 
        /// Closing Parenthesis Alignment to Start of Statement 
        /// </summary>

        ToStatement = 3,
        /// <summary>
        /// Tabbed has no summary and only value 4 among the members is not obsolete, but the whole
        /// enum is marked obsolete, so any use draws a compiler warning.
        /// </summary>
        Tabbed = 4,
        /// <summary>
        /// Kept with its number 5 so old stored values still map to a member.
        /// </summary>
        [Obsolete]
        TabbedFromOpeningBracket = 5,
    }

}
