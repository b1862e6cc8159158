/*
 * Registers layout rules for CREATE and ALTER PARTITION SCHEME in the shared alignment sets.
 * CREATE gives the statement a collapsing clause breaker. It breaks before ALL when IsAll is set
 * and before TO otherwise, and also breaks before AS. It gives the TO token its own whitespace
 * settings and aligns the file group list to TO. ALTER only adds a clause break before NEXT and
 * the usual alignment after the first token.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using TSqlTokenType = Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterPartitionSchemeRuleProvider : IRuleProvider<CreatePartitionSchemeStatement>,
        IRuleProvider<AlterPartitionSchemeStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateAlterPartitionSchemeRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(CreatePartitionSchemeStatement fragment)
        {
            var clauses = _alignments.GetOrCreateAlignmentSet(fragment);
            clauses.SetCollapseForDdl(_options);
            var clauseBreaker = clauses.AddBreakRuleForClauses();

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var toClause = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.To);

            // With ALL, as in AS PARTITION pf ALL TO ([PRIMARY]), the break goes before ALL so
            // that ALL TO stays together. Without ALL, the break goes directly before TO.
            if (fragment.IsAll)
            {
                var allParameter = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.All);
                clauseBreaker.BreakOn(allParameter);
            }
            else
            {
                clauseBreaker.BreakOn(toClause);
            }

            // The TO token gets its own alignment set in both branches, so its whitespace is set
            // the same way whether or not ALL precedes it.
            _alignments.GetOrCreateAlignmentSet(toClause).SetWhitespace(0, false, true, false);

            var tokenAs = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.As);
            clauseBreaker.BreakOn(tokenAs);

            // The parenthesised file group list aligns to TO, the same token used as the break
            // point when ALL is absent.
            _parenthesisedListRuleProvider.AlignListTo(fragment.FileGroups, toClause);
        }

        public void ProvideFor(AlterPartitionSchemeStatement fragment)
        {
            var clauses = _alignments.GetOrCreateAlignmentSet(fragment);
            var nextClauseBreaker = clauses.AddBreakRuleForClauses();

            // NEXT is looked up as an identifier, as in ALTER PARTITION SCHEME ps NEXT USED fg,
            // and the clause break is placed before it.
            var firstNext = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("NEXT");

            nextClauseBreaker.BreakOn(firstNext);

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
        }
    }
}
