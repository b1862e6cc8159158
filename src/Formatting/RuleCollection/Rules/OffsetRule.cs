/*
 * Wraps one integer offset that is fixed at construction and printed alone by ToString.
 */
namespace Format.Engine.Formatting.RuleCollection.Rules
{
    class OffsetRule
    {
        public int Offset { get; }

        public OffsetRule(int offset)
        {
            Offset = offset;
        }

        public override string ToString()
        {
            return Offset.ToString();
        }
    }
}
