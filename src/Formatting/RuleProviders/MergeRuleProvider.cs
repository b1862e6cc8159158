/*
 * Registers layout rules for T-SQL MERGE statements through three handlers: one for the whole
 * MERGE specification, and one each for the UPDATE and INSERT actions inside its WHEN clauses. The
 * constructor builds list, parenthesis and parenthesised-list helpers over the same AlignmentSets
 * and LayoutOptions, so every rule lands in one shared alignment store. The MERGE handler uses the
 * USING keyword as the anchor for ON and for each WHEN token. It also adds one wrap point per
 * action, at THEN or at the action's first token. The action handlers then align SET items and
 * INSERT column lists to their own keywords.
 */
using System;
using System.Linq;
using Format.Engine.Formatting.Alignment;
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
    class MergeRuleProvider : IRuleProvider<MergeSpecification>,
                              IRuleProvider<UpdateMergeAction>,
                              IRuleProvider<InsertMergeAction>
    {
        readonly AlignmentSets _alignments;
        readonly ListRuleProvider _listRuleProvider;
        readonly LayoutOptions _options;
        readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public MergeRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            // Both inner providers are passed as null. The OPENJSON and OPENDATASOURCE providers,
            // by contrast, pass function-call flavoured ones.
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options, null, null);
        }

        public void ProvideFor(MergeSpecification fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            // The statement's own alignment set is given the DML collapse setting before any break
            // rules are added to it.
            alignmentSet.SetCollapseForDml(_options);

            var firstBreakRule = alignmentSet.AddBreakRuleForClauses();
            // USING is found by scanning the tokens after the target table for an identifier
            // spelled USING. Every later clause aligns relative to it.
            var usingToken = fragment.Target
                                     .GetNonWhitespaceTokensAfterFragment()
                                     .FirstIdentifierToken("USING");

            firstBreakRule.BreakOn(usingToken);

            // The column alias list is aligned only when the source is a derived table with
            // columns, as in USING (VALUES (1, 2)) AS s (a, b). The null-conditional skips every
            // other kind of table reference.
            var columns = (fragment.TableReference as QueryDerivedTable)?.Columns;
            if (columns != null && columns.Any())
                _parenthesisRuleProvider.AlignTo(columns, usingToken);

            // ON is the first non-comment token before the search condition, filtered through
            // IfOfType for an On token.
            var onToken = fragment.SearchCondition
                                  .GetNonWhitespaceTokensBeforeFragment()
                                  .FirstNonComment()
                                  .IfOfType(TSqlTokenType.On);
            firstBreakRule.BreakOn(onToken);

            _alignments.GetOrCreateAlignmentSet(onToken)
                       .SetRelativeAlignment(usingToken, _options.ClauseAlignment.AsAlignmentType());

            // Two ChopAlways rules are created whose last argument is 0 and the action clause
            // count respectively. The loop feeds WHEN tokens to the first, and feeds optional
            // per-action break tokens to the second.
            var whenMatchedBreakRule = alignmentSet.AddBreakRule(BreakType.ChopAlways, null, 0);
            var whenNotMatchedBreakRule = alignmentSet.AddBreakRule(BreakType.ChopAlways, null, fragment.ActionClauses.Count);

            foreach (var action in fragment.ActionClauses)
            {
                // Each WHEN [NOT] MATCHED clause's WHEN token becomes a break point, with its own
                // alignment set placed relative to USING.
                var whenMatchedToken = action.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.When);
                whenMatchedBreakRule.BreakOn(whenMatchedToken);
                _alignments.GetOrCreateAlignmentSet(whenMatchedToken)
                           .SetRelativeAlignment(usingToken, _options.ClauseAlignment.AsAlignmentType());

                var thenToken = action.Action
                                      .GetNonWhitespaceTokensBeforeFragment()
                                      .FirstNonComment()
                                      .IfOfType(TSqlTokenType.Then);
                _alignments.GetOrCreateAlignmentSet(thenToken)
                           .SetWhitespace(new BeforeAndAfter(true));
                var actionStartToken = action.Action.GetNonWhitespaceTokens().FirstNonComment();
                // PreferBreakBeforeThenKeyword decides whether THEN or the action's first token,
                // such as UPDATE or DELETE, is the single break token used for this clause.
                var breakToken = OptionHelpers.PreferBreakToken(_options.PreferBreakBeforeThenKeyword, thenToken, actionStartToken);

                // A fresh case-expression provider is made for each clause and given USING, WHEN
                // and the chosen break token as reference points.
                var caseExpressionRuleProvider = new CaseExpressionRuleProvider(_alignments, _options);
                caseExpressionRuleProvider.AlignCaseExpression(usingToken, whenMatchedToken, breakToken);

                _alignments.GetOrCreateAlignmentSet(action.Action)
                           .AddBreakRule(BreakType.SimpleWrap, null)
                           .BreakOn(breakToken);

                // With either option on, the break token also joins the ChopAlways rule. With both
                // options off, it remains only the SimpleWrap point added just above.
                if (_options.PlaceCaseExpressionOnNewLine || _options.PreferBreakBeforeThenKeyword)
                {
                    whenNotMatchedBreakRule.BreakOn(breakToken);
                }
            }

            var rowFilterRuleProvider = new RowFilterRuleProvider(_alignments, _options);
            // Row-filter line breaks are added after all clause and action rules for the statement
            // exist.
            rowFilterRuleProvider.AddLineBreaksForRowFilter(fragment);
        }

        public void ProvideFor(UpdateMergeAction fragment)
        {
            var setToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Set);
            // SET items are aligned to the SET keyword.
            _listRuleProvider.AlignTo(fragment.SetClauses, setToken);
        }

        public void ProvideFor(InsertMergeAction fragment)
        {
            // The clause break rule receives a break point only at VALUES, and only when a column
            // list is present.
            var fragmentBreakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            var insertToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Insert);
            _alignments.GetOrCreateAlignmentSet(fragment)
                       .SetRelativeAlignment(insertToken, AlignmentType.LeftAligned);

            // Without an explicit column list, as in INSERT VALUES (1, 2) or INSERT DEFAULT
            // VALUES, no column alignment and no VALUES break are added.
            if (!fragment.Columns.Any())
                return;

            _parenthesisedListRuleProvider.AlignListTo(fragment.Columns, insertToken);
            var valuesToken = fragment.Source.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Values);
            fragmentBreakRule.BreakOn(valuesToken);
        }
    }
}
