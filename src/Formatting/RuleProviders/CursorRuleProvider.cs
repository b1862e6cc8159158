/*
 * Adds layout rules for cursor declarations and for their FOR UPDATE clause, working through one
 * shared AlignmentSets store. The DECLARE CURSOR handler gets or creates the statement's alignment
 * set, applies the DDL collapse setting, adds a clause break rule, and breaks before the SELECT of
 * the cursor definition. The FOR UPDATE handler creates nothing. It finds the enclosing
 * statement's existing set through the fragment stack, fetches its breaker named "Clause", and
 * breaks before FOR. It therefore depends on that breaker already being on the enclosing set.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CursorRuleProvider : IRuleProvider<DeclareCursorStatement>
        , IRuleProvider<UpdateForClause> {
        readonly AlignmentSets _alignments;
        readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        readonly ListRuleProvider _listRuleProvider;
        readonly LayoutOptions _options;

        public CursorRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            // Both helpers are built over the same alignments and options, so the rules they add
            // land in the store this provider writes to.
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider =
                ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }
        
        public void ProvideFor(DeclareCursorStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var breakRule = alignmentSet.AddBreakRuleForClauses();
            
            // The break goes before the first SELECT keyword of the cursor's query, so the query
            // starts its own line after DECLARE ... CURSOR FOR.
            var selectToken = fragment
                .CursorDefinition.Select
                .GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Select);
            
            breakRule.BreakOn(selectToken);

             _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
        }

        public void ProvideFor(UpdateForClause fragment)
        {
            // A cursor's FOR UPDATE can belong to a DECLARE CURSOR or to a SET @c = CURSOR
            // statement, so the nearest of either type on the fragment stack is used, and the call
            // throws if neither is there.
            var alignmentSet = _alignments.GetAlignmentSet(
                _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(DeclareCursorStatement),
                                                             typeof(SetVariableStatement)));

            var breakRule = alignmentSet.GetBreakerWithName("Clause");
            
            var forToken = fragment
                .GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.For);
            
            breakRule.BreakOn(forToken);

            // A bare FOR UPDATE has no columns, so there is no list to align. FOR UPDATE OF a, b
            // aligns a and b against the FOR token.
            if (fragment.Columns.Any())
            {
                _listRuleProvider.AlignTo(fragment.Columns, forToken);
            }
        }
    }
}
