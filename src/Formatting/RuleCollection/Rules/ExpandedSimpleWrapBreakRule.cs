/*
 * A named BreakRule fixed to ChopIfLong; its item count stays zero, so HasMultipleItems is false.
 */
using Format.Engine.Formatting.Options;

namespace Format.Engine.Formatting.RuleCollection.Rules
{

    class ExpandedSimpleWrapBreakRule : BreakRule
    {
        public ExpandedSimpleWrapBreakRule(string name) : base(BreakType.ChopIfLong, name)
        {
        }
    }
}
