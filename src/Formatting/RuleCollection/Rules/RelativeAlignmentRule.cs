/*
 * Pairs a token anchor with an alignment type, which is left-aligned unless another type is given;
 * ToString reports the type, the anchor's text and its offset.
 */
using Format.Engine.Formatting.Alignment;


namespace Format.Engine.Formatting.RuleCollection.Rules
{
    class RelativeAlignmentRule
    {
        public TokenAnchor AlignmentAnchor { get; }
        public AlignmentType Alignment { get; }

        public RelativeAlignmentRule(TokenAnchor anchor, AlignmentType alignmentType = AlignmentType.LeftAligned)
        {
            AlignmentAnchor = anchor;
            Alignment = alignmentType;
        }

        public override string ToString()
        {
            var offset = 0;
            var text = "<NULL>";
            // With no anchor, ToString reports <NULL> at offset 0 instead of reading the anchor's
            // token.
            if (AlignmentAnchor != null)
            {
                offset = AlignmentAnchor.Token.Offset;
                text = AlignmentAnchor.Token.Text;
            }
            return $"{Alignment} to {text} at offset {offset}";
        }
    }
}
