/*
 * Adds layout rules for SET variable assignments and cursor definitions. An assignment whose value
 * is a scalar subquery gets special handling when the options prefer breaking before the equals
 * sign. In that case the subquery gets its own alignment set, placed relative to SET. Every other
 * assignment goes to the variable assignment provider. A cursor definition only gets a clause
 * break before its SELECT.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    class SetStatementRuleProvider :
        IRuleProvider<SetVariableStatement>,
        IRuleProvider<CursorDefinition>
    {
        readonly AlignmentSets _alignments;
        readonly LayoutOptions _options;
        readonly VariableAssignmentRuleProvider _variableAssignmentRuleProvider;

        public SetStatementRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _variableAssignmentRuleProvider = new VariableAssignmentRuleProvider(_alignments, _options);
        }

        public void ProvideFor(SetVariableStatement fragment)
        {
            var setToken = fragment
                .GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Set);

            // For example, "SET @x = (SELECT ...)" with PreferBreakBeforeEquals on takes this
            // branch, and "SET @x = 1" does not.
            if (_options.PreferBreakBeforeEquals && fragment.Expression is ScalarSubquery)
            {
                _alignments.AddRuleForEquals(fragment, _options);
                var subAlignmentSet = _alignments.GetOrCreateAlignmentSet(fragment.Expression);
                // The subquery is left-aligned to SET and indented by one tab, so it starts under
                // the statement rather than after "=".
                subAlignmentSet.SetRelativeAlignment(setToken, AlignmentType.LeftAligned);
                subAlignmentSet.IndentByTab(_options);
            }
            else
            {
                _variableAssignmentRuleProvider.Align(fragment, setToken);
            }
        }
        public void ProvideFor(CursorDefinition fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var clauseBreaks = alignmentSet.AddBreakRuleForClauses();

            // SELECT is searched only inside the cursor's query, so the break falls before the
            // query part of the definition.
            var selectToken = fragment.Select
                .GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Select);
            clauseBreaks.BreakOn(selectToken);
        }
    }
}
