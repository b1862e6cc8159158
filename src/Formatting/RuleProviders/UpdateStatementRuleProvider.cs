/*
 * Lays out UPDATE statements and the assignments inside their SET clause. For an
 * UpdateSpecification it creates the statement's alignment set with a clause break rule, an Items
 * break rule and an Items vertical aligner. It then aligns the target to UPDATE and lays out the
 * SET clause and the row filter. AlignSetClauses fetches that same alignment set again through the
 * fragment stack, so it must run after ProvideFor has created it. Each AssignmentSetClause only
 * gets spacing before its new value.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;
using AssignmentSetClause = Microsoft.SqlServer.TransactSql.ScriptDom.AssignmentSetClause;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class UpdateStatementRuleProvider : IRuleProvider<UpdateSpecification>, IRuleProvider<AssignmentSetClause>
    {
        private readonly AlignmentSets _alignments;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public UpdateStatementRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(UpdateSpecification fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDml(_options);

            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();
            // The Items break rule is shared by the target and the first SET item, so both break
            // according to FirstListItemBreakType.
            var targetBreaker = alignmentSet.AddBreakRule(_options.FirstListItemBreakType, "Items");

            // The name Items must match the lookup in AlignSetClauses, which adds the first SET
            // item to this same aligner.
            var targetAlignmentSet = alignmentSet.AddVerticallyLinkedTokens("Items");
            targetAlignmentSet.AddAlignmentPoint(fragment.Target.GetNonWhitespaceTokens().FirstNonComment());

            var updateToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Update);
            _listRuleProvider.AlignTo(fragment.Target.ToList(), updateToken);

            var firstTargetColumnToken = fragment.Target.GetNonWhitespaceTokens()
                .FirstNonComment();
            targetBreaker.BreakOn(firstTargetColumnToken);

            // Passes the Items break rule as listItemBreaker, which ties the SET items to the same
            // break behaviour as the target.
            AlignSetClauses(fragment, updateToken, clauseBreaker, targetBreaker);

            var rowFilter = new RowFilterRuleProvider(_alignments, _options);
            rowFilter.AddLineBreaksForRowFilter(fragment);
        }

        private void AlignSetClauses(UpdateSpecification fragment, TSqlParserToken updateToken, BreakRule clauseBreaker, BreakRule listItemBreaker)
        {
            // The SET keyword is the first non-comment token before the clause list, passed
            // through IfOfType for Set.
            var setClausesToken = fragment.SetClauses.GetNonWhitespaceTokensBeforeFragment()
                .FirstNonComment()
                .IfOfType(TSqlTokenType.Set);

            clauseBreaker.BreakOn(setClausesToken);

            // SET is positioned relative to the UPDATE token using the configured clause
            // alignment, then indented as a clause.
            var setClausesAlignmentSet = _alignments.GetOrCreateAlignmentSet(setClausesToken);
            setClausesAlignmentSet.SetRelativeAlignment(updateToken, _options.ClauseAlignment.AsAlignmentType());
            setClausesAlignmentSet.IndentClause(_options);

            var firstSetClauseToken = fragment.SetClauses.GetNonWhitespaceTokens().FirstNonComment();

            // FirstOfTypeOrThrow throws when no UpdateSpecification is on the fragment stack.
            // GetAlignmentSet, unlike GetOrCreateAlignmentSet, relies on the set already created
            // in ProvideFor.
            var updateSpecification = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(UpdateSpecification));
            var setClausesItemAlignmentSet = _alignments.GetAlignmentSet(updateSpecification);
            var setClauseVerticalAligner = setClausesItemAlignmentSet.GetVerticalAlignerWithName("Items");
            // Both options must be on for the first assignment to join the target's vertical
            // alignment group.
            if (_options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
            {
                setClauseVerticalAligner.AddAlignmentPoint(firstSetClauseToken);
            }

            // Whitespace 0 with only the last flag set is applied to the first assignment token's
            // alignment set.
            _alignments.GetOrCreateAlignmentSet(firstSetClauseToken)
                .SetWhitespace(0, false, false, true);

            listItemBreaker.BreakOn(firstSetClauseToken);

            _listRuleProvider.AlignTo(fragment.SetClauses, updateToken);
        }

        public void ProvideFor(AssignmentSetClause fragment)
        {
            // Picks the first non-comment token before the new value, such as the = in SET a = 1,
            // and spaces it by SpacesAroundComparisonOperators.
            var firstNewValueToken = fragment.NewValue.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(firstNewValueToken);
            alignmentSet.SetWhitespace(_options.SpacesAroundComparisonOperators);
        }
    }
}
