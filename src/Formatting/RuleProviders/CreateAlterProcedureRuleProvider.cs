/*
 * Sets layout rules for CREATE, ALTER and CREATE OR ALTER procedure statements by sending all
 * three through one shared routine. That routine has the parameter provider align the parameters.
 * It then picks parenthesised or plain list alignment, depending on whether a left parenthesis
 * opens the parameter list. Last, it adds clause breaks before WITH, AS and the first token of the
 * body. GetAsToken is internal static and takes an optional return type, so it can find AS for
 * other bodies that derive from ProcedureStatementBodyBase too.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterProcedureRuleProvider :
        IRuleProvider<CreateProcedureStatement>,
        IRuleProvider<AlterProcedureStatement>,
        IRuleProvider<CreateOrAlterProcedureStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ProcedureParameterRuleProvider _procedureParameterRuleProvider;
        private readonly StatementAlignmentRuleProvider _statementAlignmentRuleProvider;

        public CreateAlterProcedureRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            // This plain list provider is used only for parameters written without parentheses,
            // and it takes the option that sets where the first procedure parameter breaks.
            _listRuleProvider = new ListRuleProvider(_alignments, _options,
                firstItemBreakType: options.FirstCreateProcedureParamBreakType);
            _parenthesisedListRuleProvider = ParenthesisedListRuleProvider.ForCreateProcedure(alignments, options);
            _procedureParameterRuleProvider = new ProcedureParameterRuleProvider(_alignments, _options);
            _statementAlignmentRuleProvider = new StatementAlignmentRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateProcedureStatement fragment)
        {
            FormatProcedureStatementBody(fragment);
        }

        public void ProvideFor(AlterProcedureStatement fragment)
        {
            FormatProcedureStatementBody(fragment);
        }

        public void ProvideFor(CreateOrAlterProcedureStatement fragment)
        {
            FormatProcedureStatementBody(fragment);
        }

        private void FormatProcedureStatementBody(ProcedureStatementBody fragment)
        {
            // The first CREATE or ALTER keyword is the anchor both list alignments indent against;
            // for CREATE OR ALTER that is the leading CREATE.
            var firstToken = FragmentHelpers.GetNonWhitespaceTokens(fragment)
                .FirstTokenOfType(TSqlTokenType.Create, TSqlTokenType.Alter);

            // This runs even when there are no parameters; only the list alignment below is
            // skipped for an empty list.
            _procedureParameterRuleProvider.AlignTo(fragment.Parameters, fragment);

            if (fragment.Parameters.Any())
            {
                // T-SQL accepts procedure parameters with or without surrounding parentheses, so
                // the first non-comment token before the first parameter decides the layout. "(@a
                // int)" takes the parenthesised path, and "@a int" leaves this null and takes the
                // plain list path.
                var lastTokenOfOpeningBlock =
                    fragment.Parameters
                        .GetNonWhitespaceTokensBeforeFragment()
                        .FirstNonComment()
                        .IfOfType(TSqlTokenType.LeftParenthesis);

                if (lastTokenOfOpeningBlock != null)
                {
                    _parenthesisedListRuleProvider.AlignListTo(fragment.Parameters, firstToken);
                }
                else
                {
                    _listRuleProvider.AlignTo(fragment.Parameters, firstToken, true);
                }
            }

            // One break rule in the statement's alignment set collects every clause break below.
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment)
                .AddBreakRuleForClauses();

            if (fragment.Options.Any())
            {
                // WITH is looked for only among the tokens before the options, so a WITH inside
                // the body is not picked.
                var firstToken2 = fragment.Options
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.With);

                breakRule.BreakOn(firstToken2);
            }

            // AS gets a break in every case, whether or not parameters or options are present.
            TSqlParserToken asToken = GetAsToken(fragment);
            breakRule.BreakOn(asToken);

            var statementStartingToken = TSqlTokenHelpers.FirstNonComment(
                fragment.GetNonWhitespaceTokensAfterToken(asToken, false));

            // A body starting with BEGIN stays on the AS line unless PlaceBeginOnNewLine is set,
            // and then the statement list is left unaligned here. "AS SELECT 1" always breaks
            // before SELECT.
            if (!statementStartingToken.IsOfType(TSqlTokenType.Begin) ||
                _options.PlaceBeginOnNewLine)
            {
                breakRule.BreakOn(statementStartingToken);

                // StatementList can be null, for example with a method specifier in place of a
                // body, so alignment is skipped then.
                if (fragment.StatementList != null)
                {
                    _statementAlignmentRuleProvider.Align(fragment.StatementList);
                }
            }
        }

        /// <summary>
        /// Finds the AS keyword that opens a routine body, or null if none of the lookups match.
        /// </summary>
        internal static TSqlParserToken GetAsToken(ProcedureStatementBodyBase fragment, TSqlFragment returnType = null)
        {
            // For a SELECT return type, the AS is taken from the tokens before the first token of
            // the SELECT statement.
            if (returnType is SelectFunctionReturnType resultType)
            {
                var firstTokenOfSelectStatement = 
                    resultType.SelectStatement.GetNonWhitespaceTokens()
                        .FirstNonComment();

                return fragment
                    .GetNonWhitespaceTokensBeforeToken(firstTokenOfSelectStatement, true)
                    .FirstTokenOfType(TSqlTokenType.As);
            }

            // Tried in order: AS just before a method specifier, then AS just before the statement
            // list, then the last AS in the fragment when reading its tokens from the end.
            return fragment.MethodSpecifier?.GetNonWhitespaceTokensBeforeFragment()
                       .FirstNonComment()
                       .IfOfType(TSqlTokenType.As)
                   ?? fragment.StatementList?.GetNonWhitespaceTokensBeforeFragment()
                       .FirstNonComment()
                       .IfOfType(TSqlTokenType.As)
                   ?? fragment.GetNonWhitespaceTokensReversed()
                       .FirstTokenOfType(TSqlTokenType.As);
        }
    }
}
