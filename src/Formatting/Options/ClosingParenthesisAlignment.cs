using System;

namespace Format.Engine.Formatting.Options
{
    /// "Closing parenthesis " for the below enum mappings
    public enum ClosingParenthesisAlignment
    {
        /// <summary>
        /// Obsolete members stay so that stored values 1 and 4 still convert; new code should not
        /// pick them.
        /// </summary>
        [Obsolete]
        EndOfLine = 1,
        ToOpeningBracket = 2,
        ToClause = 3,
        [Obsolete]
        ToContents = 4,
        Tabbed = 5
    }
}
