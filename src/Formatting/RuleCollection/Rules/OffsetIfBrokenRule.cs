/*
 * Holds a single settable flag, ShouldOffset, which starts as false.
 */
namespace Format.Engine.Formatting.RuleCollection.Rules
{
    class OffsetIfBrokenRule
    {
        public bool ShouldOffset { get; set; }
    }
}
