using System;

namespace Format.Engine.Formatting.Options
{
    /// "Comma Alignment" for the below enum mappings
    public enum CommaAlignment
    {
        /// <summary>
        /// Value 1 is kept only so saved settings with it still load.
        /// </summary>
        [Obsolete]
        EndOfLine = 1,
        ToList = 2,
        AsPartOfList = 3,
        ToStatement = 4,
    }
}
