/*
 * Orders calculated alignments by their token's character offset in the script, so a sort puts
 * them in source order; Instance is a shared stateless comparer.
 */
using System.Collections.Generic;
using Format.Engine.Formatting.Alignment;

namespace Format.Engine.Formatting.Helpers.Comparers
{
    internal class CalculatedAlignmentComparer : IComparer<CalculatedAlignment>
    {
        public static CalculatedAlignmentComparer Instance { get; } = new CalculatedAlignmentComparer();

        public int Compare(CalculatedAlignment x, CalculatedAlignment y)
        {
            return x.Token.Offset.CompareTo(y.Token.Offset);
        }
    }
}
