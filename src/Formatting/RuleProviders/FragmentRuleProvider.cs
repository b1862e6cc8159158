/*
 * Runs for fragments in general to keep the shared fragment stack in step with the current
 * fragment, which the other providers query through Parent and FirstOfType. For statements it also
 * either preserves or collapses line breaks between statements and can keep empty lines within
 * them, according to the layout options.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class FragmentRuleProvider : IRuleProvider<TSqlFragment>
    {
        private readonly AlignmentSets _alignments;
        private readonly ExistingSpacingCollapser _existingSpacingCollapser;
        private readonly ExistingSpacingPreserver _existingSpacingPreserver;
        private readonly LayoutOptions _options;

        public FragmentRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            _existingSpacingCollapser = new ExistingSpacingCollapser(_alignments, _options);
            _existingSpacingPreserver = new ExistingSpacingPreserver(_alignments);
        }

        public void ProvideFor(TSqlFragment fragment)
        {
            // The stack is trimmed before pushing. Pushing only when the fragment is not already
            // on top avoids a duplicate entry if this runs twice for one fragment.
            _alignments.FragmentStack.RemoveNonParentFragments(fragment);
            _alignments.FragmentStack.PushIfNotAlreadyOnTop(fragment);

            if (fragment is TSqlStatement)
            {
                // Between statements, breaks are either preserved, including after the final
                // statement when possible, or collapsed.
                if (_options.PreserveLineSpacingBetweenStatements)
                {
                    _existingSpacingPreserver.PreserveLineBreaksBetweenStatements(fragment);
                    _existingSpacingPreserver.TryPreserveLineBreaksAfterFinalStatement(fragment);
                }
                else
                {
                    _existingSpacingCollapser.CollapseLineBreaksBetweenStatements(fragment);
                }

                // Independent of the choice above, so empty lines inside statements can be kept
                // even when the breaks between statements are collapsed.
                if (_options.PreserveLineSpacingWithinStatements)
                {
                    _existingSpacingPreserver.PreserveEmptyLinesWithinStatements(fragment);
                }
            }
        }
    }
}
