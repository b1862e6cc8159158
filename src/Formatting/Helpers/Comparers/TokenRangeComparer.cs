using System.Collections.Generic;
using Format.Engine.Formatting.Alignment;

namespace Format.Engine.Formatting.Helpers.Comparers
{
    /// <summary>
    /// Sorts ranges by start offset. At the same start the longer range comes first, so an
    /// enclosing range precedes the ranges it contains.
    /// </summary>
    internal class TokenRangeComparer : IComparer<TokenRange>
    {
        public int Compare(TokenRange x, TokenRange y)
        {
            //order by start, but if same start then by descending end. 

            var compareResult = x.Start.Offset.CompareTo(y.Start.Offset);

            if (compareResult == 0)
            {
                // The operands are swapped on purpose to sort by descending end offset.
                compareResult = y.End.Offset.CompareTo(x.End.Offset);
            }

            return compareResult;
        }
    }
}
