/*
 * Builds layout rules for T-SQL EXEC forms: EXECUTE statements, EXECUTE used as an INSERT source,
 * EXECUTE AS, and their parameters, options, linked-server AT clauses, context clauses, WITH
 * RESULT SETS definitions and concatenated string lists. The statement-level handlers create the
 * statement's alignment set with a clause break rule. The handlers for nested fragments find that
 * statement on the fragment stack and add break tokens to its breaker named "Clause", fetched with
 * GetAlignmentSet rather than created. Parameter lists align to the EXEC or EXECUTE keyword
 * through a list provider, and result set columns go through a parenthesised list provider built
 * once in the constructor.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class ExecRuleProvider : IRuleProvider<ExecuteStatement>,
                                      IRuleProvider<ExecuteAsStatement>,
                                      IRuleProvider<ExecuteParameter>,
                                      IRuleProvider<ExecuteOption>,
                                      IRuleProvider<ExecuteSpecification>,
                                      IRuleProvider<ExecuteContext>,
                                      IRuleProvider<ResultSetsExecuteOption>,
                                      IRuleProvider<InlineResultSetDefinition>,
                                      IRuleProvider<ResultColumnDefinition>,
                                      IRuleProvider<ExecutableStringList>,
                                      IRuleProvider<ExecuteInsertSource>
    {
        private readonly AlignmentSets _alignments;
        /// <summary>
        /// Always the same instance as _parenthesisRuleProvider; it is only a second name for the
        /// string-list case.
        /// </summary>
        private readonly ParenthesisRuleProvider _executableStringListParenthesisRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public ExecRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            // Both fields hold one object, so string-list parentheses and the outer RESULT SETS
            // parentheses are aligned by the same provider and options.
            _executableStringListParenthesisRuleProvider = _parenthesisRuleProvider;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);

            // Result set definitions use a provider that skips the opening parenthesis alignment,
            // so it follows the list, and pass no list provider of their own.
            var resultSetDefinitionParenthesisProvider = new ParenthesisRuleProvider(_alignments,
                                                                                     _options,
                                                                                     suppressOpeningParenthesisAlignment: true);

            _parenthesisedListRuleProvider =
                new ParenthesisedListRuleProvider(_alignments, _options, listRuleProvider: null,
                                                  parenthesisRuleProvider: resultSetDefinitionParenthesisProvider);
        }

        public void ProvideFor(ExecuteStatement fragment)
        {
            AlignExecBody(fragment, fragment.ExecuteSpecification.ExecutableEntity);
        }

        public void ProvideFor(ExecuteInsertSource fragment)
        {
            AlignExecBody(fragment, fragment.Execute.ExecutableEntity);
        }

        /// <summary>
        /// Shared by plain EXEC statements and INSERT ... EXEC sources. It collapses the statement
        /// for DDL when the options ask for it and adds the clause breaker. It then aligns any
        /// string list's parentheses and any parameter list to the EXEC or EXECUTE keyword.
        /// </summary>
        private void AlignExecBody(TSqlFragment fragment, ExecutableEntity executableEntity)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);

            alignmentSet.SetCollapseForDdl(_options);
            alignmentSet.AddBreakRuleForClauses();

            // Either spelling of the keyword is accepted; the result may be null, which the
            // parameter step below allows for.
            var alignmentToken = fragment.GetNonWhitespaceTokens()
                                         .FirstTokenOfType(TSqlTokenType.Exec,
                                                           TSqlTokenType.Execute);

            // Only a string list such as EXEC('...' + @sql) has parentheses to align; a procedure
            // reference skips this step.
            if (executableEntity is ExecutableStringList)
            {
                _executableStringListParenthesisRuleProvider.AlignTo(executableEntity, alignmentToken);
            }

            _alignments.AddRuleForEquals(fragment, _options);

            var parameters = executableEntity.Parameters;
            // A call without parameters adds no list rule at all.
            if (parameters.Any())
            {
                // When no EXEC or EXECUTE token was found, the parameters align to the first
                // identifier token of the executable entity instead.
                var listItemAlignmentToken = alignmentToken ?? executableEntity.GetNonWhitespaceTokens()
                                                                               .FirstIdentifierToken();
                _listRuleProvider.AlignTo(parameters, listItemAlignmentToken, true);
            }
        }

        /// <summary>
        /// The WITH clause exists only when a cookie variable or NO REVERT is given, so a bare
        /// EXECUTE AS gets the clause breaker but no break token.
        /// </summary>
        public void ProvideFor(ExecuteAsStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);

            alignmentSet.SetCollapseForDdl(_options);
            var breakRule = alignmentSet.AddBreakRuleForClauses();
            if (fragment.Cookie != null || fragment.WithNoRevert)
            {
                // Searched from the end of the statement, so the last WITH token is the one that
                // breaks.
                var withClauseToken = fragment.GetNonWhitespaceTokensReversed()
                                              .FirstTokenOfType(TSqlTokenType.With);
                breakRule.BreakOn(withClauseToken);
            }
        }

        public void ProvideFor(ExecuteParameter fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(ExecuteOption fragment)
        {
            // Acts only when an ExecuteStatement is on the fragment stack; options under any other
            // parent add nothing here.
            var execStatement = _alignments.FragmentStack.FirstOfType<ExecuteStatement>();
            if (execStatement != null)
            {
                var breakRule = _alignments.GetAlignmentSet(execStatement).GetBreakerWithName("Clause");
                // The token is taken from before the whole options list, not from this option.
                // Every option in one statement therefore resolves to the same single WITH token,
                // and the token is used only if it really is WITH.
                var precedingToken = execStatement.Options
                                                  .GetNonWhitespaceTokensBeforeFragment()
                                                  .FirstNonComment()
                                                  .IfOfType(TSqlTokenType.With);
                breakRule.BreakOn(precedingToken);
            }
        }

        public void ProvideFor(ExecuteSpecification fragment)
        {
            // Only a linked-server call has an AT clause to break on.
            if (fragment.LinkedServer != null)
            {
                // The parent may be a plain EXEC or an INSERT ... EXEC source; if neither is on
                // the stack this throws.
                var parentFragment = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(ExecuteStatement),
                                                                                  typeof(ExecuteInsertSource));
                var breakRule = _alignments.GetAlignmentSet(parentFragment).GetBreakerWithName("Clause");

                // AT is matched as an identifier token, not by a keyword token type.
                var atKeywordToken = fragment.GetNonWhitespaceTokens()
                                             .FirstIdentifierToken("AT");
                breakRule.BreakOn(atKeywordToken);
            }
        }

        public void ProvideFor(ExecuteContext fragment)
        {
            // A context clause can belong to any of these three parents, and the lookup throws
            // when none of them is on the stack.
            var parentFragment = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(ExecuteStatement),
                                                                              typeof(ExecuteAsStatement),
                                                                              typeof(ExecuteInsertSource));

            var breakRule = _alignments.GetAlignmentSet(parentFragment).GetBreakerWithName("Clause");

            // The AS before the context breaks only when the context sits directly inside an
            // ExecuteSpecification, as in EXEC proc AS USER = 'u'. Under EXECUTE AS the AS keyword
            // belongs to the statement itself and is not broken.
            if (_alignments.FragmentStack.Parent is ExecuteSpecification)
            {
                var precedingToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                                             .FirstNonComment()
                                             .IfOfType(TSqlTokenType.As);
                breakRule.BreakOn(precedingToken);
            }

            _alignments.AddRuleForEquals(fragment, _options);
        }

        /// <summary>
        /// Breaks the clause before WITH and aligns the outer parentheses of the whole RESULT SETS
        /// list after that WITH. Each definition then gets its own parenthesised alignment set,
        /// left-aligned to the outer opening parenthesis.
        /// </summary>
        public void ProvideFor(ResultSetsExecuteOption fragment)
        {
            var parentFragment =
                _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(ExecuteStatement), typeof(ExecuteAsStatement));
            var breakRule = _alignments.GetAlignmentSet(parentFragment).GetBreakerWithName("Clause");

            // The first WITH token inside the option; it serves both as the clause break point and
            // as the anchor for the outer parentheses.
            var breakToken = fragment.GetNonWhitespaceTokens()
                                     .FirstTokenOfType(TSqlTokenType.With);

            breakRule.BreakOn(breakToken);

            var openingParenToken = fragment.GetNonWhitespaceTokens()
                                            .FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            // Read in reverse so the last right parenthesis, the one closing the whole list, is
            // paired with the first left parenthesis.
            var closingParenToken = fragment.GetNonWhitespaceTokensReversed()
                                            .FirstTokenOfType(TSqlTokenType.RightParenthesis);
            _parenthesisRuleProvider.AlignTo(openingParenToken, closingParenToken, fragment, breakToken);

            foreach (var definition in fragment.Definitions)
            {
                // Each definition is handled through the parentheses around it, so the alignment
                // set covers the bracketed range rather than the definition alone.
                var parenthesesRange = TSqlTokenHelpers.SurroundingParentheses(definition);
                var definitionAlignmentSet = _alignments.GetOrCreateAlignmentSet(parenthesesRange);
                definitionAlignmentSet.SetRelativeAlignment(openingParenToken, AlignmentType.LeftAligned);
                // With IndentParenthesisedExpression on, the contents shift one tab past the outer
                // parenthesis; otherwise they stay flush with it.
                if (_options.IndentParenthesisedExpression)
                {
                    definitionAlignmentSet.IndentByTab(_options);
                }

                // The break type comes from the parenthesis layout option, and the rule's first
                // break point is the definition's own opening parenthesis.
                definitionAlignmentSet.AddBreakRule(_options.ParenthesisLayout.ContentsBreakType()
                                                    , null, 0)
                                      .BreakOn(parenthesesRange.Start);
            }
        }

        /// <summary>
        /// Requires an ExecuteStatement on the stack and throws otherwise. It adds a second breaker
        /// named "Clause" on that statement, breaking at the first left parenthesis of the
        /// enclosing RESULT SETS option.
        /// </summary>
        public void ProvideFor(InlineResultSetDefinition fragment)
        {
            var breakToken = _alignments.FragmentStack.FirstOfType<ResultSetsExecuteOption>()
                                        .GetNonWhitespaceTokens()
                                        .FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            var executeParent = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(ExecuteStatement));

            _alignments.GetOrCreateAlignmentSet(executeParent)
                       .AddBreakRule(_options.ParenthesisLayout.OpeningParenthesisBreakType(), "Clause")
                       .BreakOn(breakToken);

            // Only a left parenthesis directly before the column list, skipping comments, is used
            // as the anchor for the columns.
            var parenthesisToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                                           .FirstNonComment()
                                           .IfOfType(TSqlTokenType.LeftParenthesis);
            _parenthesisedListRuleProvider.AlignListTo(fragment.ResultColumnDefinitions, parenthesisToken);
        }

        /// <summary>
        /// Columns get their layout from the list alignment in the InlineResultSetDefinition
        /// handler, so nothing is added per column.
        /// </summary>
        public void ProvideFor(ResultColumnDefinition fragment)
        {
        }

        public void ProvideFor(ExecutableStringList fragment)
        {
            var concatOperatorTokens = fragment.Strings
                                               .GetNonWhitespaceTokens()
                                               .AllOfType(TSqlTokenType.Plus);
            foreach (var plusToken in concatOperatorTokens)
            {
                _alignments.GetOrCreateAlignmentSet(plusToken)
                           .SetWhitespace(_options.SpacesAroundArithmeticOperators);
            }
        }
    }
}
