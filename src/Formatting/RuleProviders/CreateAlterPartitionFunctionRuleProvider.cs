/*
 * Registers layout rules for CREATE and ALTER PARTITION FUNCTION in the shared alignment sets.
 * Each method first creates the statement's own set with collapse and a clause breaker, then
 * aligns everything after the first token. CREATE aligns the parameter-type parentheses to the
 * function name, aligns the boundary value parentheses and list to the CREATE token, and breaks
 * before AS. ALTER aligns the parentheses after the name and the RANGE boundary parentheses, then
 * breaks before SPLIT or MERGE. Each call builds fresh ParenthesisRuleProvider instances: one with
 * default arguments for the name or type parentheses, and one with a final false argument for
 * boundary values.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using TSqlTokenType = Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterPartitionFunctionRuleProvider : IRuleProvider<CreatePartitionFunctionStatement>,
        IRuleProvider<AlterPartitionFunctionStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterPartitionFunctionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(CreatePartitionFunctionStatement fragment)
        {
            var clauses = _alignments.GetOrCreateAlignmentSet(fragment);
            clauses.SetCollapseForDdl(_options);
            var clauseBreaker = clauses.AddBreakRuleForClauses();

            // The CREATE token is the anchor for the boundary value parentheses and list below, so
            // those values line up relative to the start of the statement.
            var first = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Create);

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var parenthesisProvider = new ParenthesisRuleProvider(_alignments, _options);
            // The parameter type's parentheses, as in pf(int), align to the first non-comment
            // token of the function name.
            parenthesisProvider.AlignTo(fragment.ParameterType, fragment.Name.GetNonWhitespaceTokens().FirstNonComment());

            // A second provider, differing only in its final false argument, is kept separate for
            // the boundary value list.
            var parenthesisProviderParameter =
                new ParenthesisRuleProvider(_alignments, _options, null, null, null, null, null, null, false);

            var parameters = fragment.BoundaryValues;
            parenthesisProviderParameter.AlignTo(parameters, first);

            _listRuleProvider.AlignTo(parameters, first, true);

            // The first AS starts the RANGE clause. In CREATE PARTITION FUNCTION pf(int) AS RANGE
            // LEFT FOR VALUES (1, 10), the break falls before AS.
            clauseBreaker.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.As));
        }

        public void ProvideFor(AlterPartitionFunctionStatement fragment)
        {
            var clauses = _alignments.GetOrCreateAlignmentSet(fragment);
            clauses.SetCollapseForDdl(_options);
            var clauseBreaker = clauses.AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // The first ( and ) in the statement are the pair right after the name. In ALTER
            // PARTITION FUNCTION pf() SPLIT RANGE (100), they are the empty () and not the
            // boundary's parentheses.
            var openingParenthesis = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.LeftParenthesis);

            var closingParenthesis = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.RightParenthesis);

            var parenthesisProviderName = new ParenthesisRuleProvider(_alignments, _options);
            parenthesisProviderName.AlignTo(
                openingParenthesis,
                closingParenthesis,
                fragment,
                fragment.Name.GetNonWhitespaceTokens().FirstNonComment());

            var parenthesisProviderBoundary =
                new ParenthesisRuleProvider(_alignments, _options, null, null, null, null, null, null, false);

            // The boundary value's parentheses align to the RANGE keyword, e.g. (100) in SPLIT
            // RANGE (100).
            parenthesisProviderBoundary.AlignTo(
                fragment.Boundary,
                fragment.GetNonWhitespaceTokens().FirstIdentifierToken("RANGE"));

            // IsSplit picks the SPLIT identifier; otherwise the MERGE token is searched for, so
            // the break falls before whichever operation the statement performs.
            var breakOnToken = fragment.IsSplit
                ? fragment.GetNonWhitespaceTokens().FirstIdentifierToken("SPLIT")
                : fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Merge);

            clauseBreaker.BreakOn(breakOnToken);
        }
    }
}
