/*
 * Pairs a token range with the alignment set that applies to it.
 */
namespace Format.Engine.Formatting.Alignment.Trie
{
    internal interface IRangeWithAlignments
    {
        TokenRange TokenRange { get; }
        AlignmentSet Alignments { get; }
    }
}
