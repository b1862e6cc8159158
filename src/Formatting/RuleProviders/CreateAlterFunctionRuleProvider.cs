/*
 * Sets up layout rules for CREATE, ALTER and CREATE OR ALTER FUNCTION statements, for CREATE
 * AGGREGATE, and for the RETURN ( SELECT ... ) of inline table-valued functions. The three
 * function entry points share one body routine. It finds the header token, the body start and the
 * AS token. It then calls a common routine that adds a clause break rule to the statement's
 * alignment set and aligns the parameters, the parentheses, RETURNS and AS. That rule is returned
 * so the WITH options and the body start can also break on it.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Collections.Generic;
using System.Linq;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterFunctionRuleProvider : IRuleProvider<CreateFunctionStatement>,
                                                     IRuleProvider<CreateOrAlterFunctionStatement>, 
                                                     IRuleProvider<AlterFunctionStatement>,
                                                     IRuleProvider<CreateAggregateStatement>,
                                                     IRuleProvider<SelectFunctionReturnType>
    {
        /// <summary>
        /// Shared alignment store, keyed by fragment or token; every helper provider receives it,
        /// so their rules land in the same sets.
        /// </summary>
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedExpressionRuleProvider _parenthesisedExpressionRuleProvider;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ProcedureParameterRuleProvider _procedureParameterRuleProvider;
        private readonly StatementAlignmentRuleProvider _statementAlignmentRuleProvider;
        /// <summary>
        /// Helpers are built once over the same alignments and options; the clause and list helpers
        /// use their function/procedure and create-definition presets.
        /// </summary>
        public CreateAlterFunctionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _statementAlignmentRuleProvider = new StatementAlignmentRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForFunctionProcedureStatement(_alignments, _options);
            _procedureParameterRuleProvider = new ProcedureParameterRuleProvider(_alignments, _options);
            _parenthesisedListRuleProvider = ParenthesisedListRuleProvider.ForCreateDefinitions(_alignments, _options);
            _parenthesisedExpressionRuleProvider = new ParenthesisedExpressionRuleProvider(_alignments, _options);
        }
        public void ProvideFor(CreateFunctionStatement fragment)
        {
            FormatFunctionStatementBody(fragment);
        }

        public void ProvideFor(CreateOrAlterFunctionStatement fragment)
        {
            FormatFunctionStatementBody(fragment);
        }
        public void ProvideFor(AlterFunctionStatement fragment)
        {
            FormatFunctionStatementBody(fragment);
        }

        private void FormatFunctionStatementBody(FunctionStatementBody fragment)
        {
            // Falls back to the PROCEDURE token when no FUNCTION token is present.
            var firstToken = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Function) ??
                fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Procedure);

            // A T-SQL body is its statement list; an external method body becomes a fragment that
            // starts at AS; otherwise the body is null.
            var bodyFragment = (fragment.StatementList as TSqlFragment) ??
                (fragment.MethodSpecifier is MethodSpecifier ms ? ms.AsFakeFragmentWithStart(TSqlTokenType.As) : null);

            var firstNonWhitespaceBodyTokenFragment = bodyFragment;

            // For inline table-valued functions, body breaking and alignment start at the RETURN
            // select fragment instead of the statement list.
            if (fragment.ReturnType is SelectFunctionReturnType selectReturnType)
            {
                firstNonWhitespaceBodyTokenFragment = selectReturnType;
            }

            var asToken = CreateAlterProcedureRuleProvider.GetAsToken(fragment, fragment.ReturnType);

            var clauseBreaker = ProvideForCommonFunction(fragment, firstToken, asToken, fragment.ReturnType, fragment.Parameters);

            FormatOptions(fragment.Options, clauseBreaker);

            // A non-empty statement list lays out its own statements; otherwise the body's first
            // non-comment token, such as RETURN or AS, breaks as a clause.
            if (!(firstNonWhitespaceBodyTokenFragment is StatementList statement && statement.Statements.Any()))
            {
                var firstTokenOfFragment = firstNonWhitespaceBodyTokenFragment.GetNonWhitespaceTokens().FirstNonComment();
                clauseBreaker.BreakOn(firstTokenOfFragment);
            }

            _statementAlignmentRuleProvider.Align(firstNonWhitespaceBodyTokenFragment);
        }

        /// <summary>
        /// The search for WITH happens only when at least one option exists, so a function without
        /// options gets no extra break.
        /// </summary>
        private static void FormatOptions(IList<FunctionOption> options, BreakRule clauseBreaker)
        {
            if (options.Any())
            {
                var optionToken = options.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.With);
                clauseBreaker.BreakOn(optionToken);
            }
        }

        public void ProvideFor(CreateAggregateStatement fragment)
        {
            // An aggregate has no FUNCTION keyword: CREATE AGGREGATE names it as an identifier.
            var firstToken = fragment.GetNonWhitespaceTokens()
                             .FirstIdentifierToken("AGGREGATE");
            // For an aggregate, AS is the AS token found among the tokens before the assembly
            // name.
            var asToken = fragment.AssemblyName.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.As);

            ProvideForCommonFunction(fragment, firstToken, asToken, fragment.ReturnType, fragment.Parameters);
        }
        /// <summary>
        /// Returns the clause break rule so callers can add further break points to the same rule.
        /// </summary>
        private BreakRule ProvideForCommonFunction(TSqlFragment fragment, TSqlParserToken firstToken, TSqlParserToken asToken, TSqlFragment returnFragment, IList<ProcedureParameter> parameters)
        {
            // RETURNS is matched as an identifier, searched only among the tokens before the
            // return type.
            var returnsToken = returnFragment.GetNonWhitespaceTokensBeforeFragment().FirstIdentifierToken("RETURNS");

            var clauseBreaker = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            clauseBreaker.BreakOn(returnsToken);
            clauseBreaker.BreakOn(asToken);

            // With parameters, the list aligns to the header token; without them, the empty
            // parentheses after the header still get parenthesis rules, with an empty fragment
            // list.
            if (parameters.Any())
            {
                _parenthesisedListRuleProvider.AlignListTo(parameters, firstToken);
            }
            else
            {
                var parenthesesRange = fragment.FirstParenthesesAfterToken(firstToken);

                ParenthesisRuleProvider.ForCreateAlterStatement(_alignments, _options).
                    AlignTo(parenthesesRange.Start, parenthesesRange.End, new List<TSqlFragment>(), fragment, firstToken);
            }

            // Called even when the parameter list is empty.
            _procedureParameterRuleProvider.AlignTo(parameters, fragment);

            // RETURNS and AS are aligned as clauses relative to the header token.
            _clauseAlignmentRuleProvider.AlignTo(returnsToken, firstToken, null);
            // The AS token can be null, so AS gets whitespace and alignment rules only when it
            // exists.
            if (asToken != null)
            {
                var asTokenAlignmentSet = _alignments.GetOrCreateAlignmentSet(asToken);
                // Zero whitespace adds no extra line or space before AS; the break comes from the
                // clause breaker.
                asTokenAlignmentSet.SetWhitespace(0);
                _clauseAlignmentRuleProvider.AlignTo(asToken, firstToken, null);
            }

            return clauseBreaker;
        }

        public void ProvideFor(SelectFunctionReturnType fragment)
        {
            // Despite its name, this holds the RETURN token.
            var tableToken =
                 fragment.GetNonWhitespaceTokens()
                     .FirstTokenOfType(TSqlTokenType.Return);

            // The fix-up starts the fragment at RETURN. Inline table-valued with parentheses means
            // the second token is an opening parenthesis, as in RETURN ( SELECT ... ).
            bool isInlineTableValue = fragment.GetNonWhitespaceTokens().ElementAtOrDefault(1).IsOfType(TSqlTokenType.LeftParenthesis);

            // A RETURN without an opening parenthesis as its second token gets no rules here.
            if (isInlineTableValue)
            {
                // Throws when the fragment stack has no enclosing statement; GetAlignmentSet is
                // used rather than GetOrCreate, so the statement's set must already exist.
                var statementFragment = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(TSqlStatement));
                _alignments.GetAlignmentSet(statementFragment).GetBreakerWithName("Clause").BreakOn(tableToken);

                // The select is aligned inside its parentheses relative to RETURN, and then its
                // own clauses are aligned.
                _parenthesisedExpressionRuleProvider.AlignTo(fragment.SelectStatement, tableToken);
                _statementAlignmentRuleProvider.Align(fragment.SelectStatement);
            }
        }
    }
}
