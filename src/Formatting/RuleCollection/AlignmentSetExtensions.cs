/*
 * Extension methods that turn layout options into settings on an alignment set. Indentation raises
 * the offset to the tab width or the clause indentation. Clause breaking adds a chop-always rule.
 * Collapsing short DDL, DML and subquery text is configured only when the matching option flag is
 * on.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection.Rules;

namespace Format.Engine.Formatting.RuleCollection
{
    internal static class AlignmentSetExtensions
    {
        public static void IndentByTab(this AlignmentSet alignmentSet, LayoutOptions layoutOptions)
        {
            alignmentSet.SetOffsetIfLarger(layoutOptions.NumberOfSpacesInTab);
        }

        public static void IndentClause(this AlignmentSet alignmentSet, LayoutOptions layoutOptions)
        {
            alignmentSet.SetOffsetIfLarger(layoutOptions.ClauseIndentation);
        }

        public static BreakRule AddBreakRuleForClauses(this AlignmentSet alignmentSet)
        {
            // The rule is returned so callers can attach break tokens to it, as the variable
            // assignment provider does with BreakOn.
            return alignmentSet.AddBreakRule(BreakType.ChopAlways, "Clause", 0);
        }

        public static void SetCollapseForDdl(this AlignmentSet alignmentSet, LayoutOptions layoutOptions)
        {
            // When the flag is off, the set is left untouched and no collapse threshold is
            // configured.
            if (layoutOptions.CollapseShortDdlStatements)
            {
                alignmentSet.SetCollapse(layoutOptions.CollapseIfShortDdlCharacterCount, false);
            }
        }

        public static void SetCollapseForDml(this AlignmentSet alignmentSet, LayoutOptions layoutOptions)
        {
            if (layoutOptions.CollapseShortDmlStatements)
            {
                alignmentSet.SetCollapse(layoutOptions.CollapseIfShortDmlCharacterCount, false);
            }
        }

        public static void SetCollapseForSubquery(this AlignmentSet alignmentSet, LayoutOptions layoutOptions)
        {
            if (layoutOptions.CollapseShortSubqueries)
            {
                alignmentSet.SetCollapse(layoutOptions.CollapseIfShortSubqueryCharacterCount, false);
            }
        }
    }
}
