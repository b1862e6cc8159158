/*
 * Registers layout rules for CREATE COLUMN MASTER KEY statements, their parameters, and OPEN
 * MASTER KEY statements. The statement handler aligns the text after the first token and builds a
 * DDL-collapsed alignment set with a clause break rule. It then breaks at the WITH that introduces
 * the parameters and aligns the parenthesised parameter list to the CREATE token. Parameters and
 * OPEN MASTER KEY statements only get equals-sign alignment.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateColumnMasterKeyRuleProvider
        : IRuleProvider<CreateColumnMasterKeyStatement>,
            IRuleProvider<ColumnMasterKeyParameter>,
            IRuleProvider<OpenMasterKeyStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateColumnMasterKeyRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateColumnMasterKeyStatement fragment)
        {
            // The variable named openingParen holds the first CREATE token, which is the anchor
            // the parameter list is aligned to at the end.
            var openingParen = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Create);

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var set = _alignments.GetOrCreateAlignmentSet(fragment);
            set.SetCollapseForDdl(_options);

            // The clause rule is created after the alignment after the first token, and on the
            // collapsed set, so the WITH break below belongs to it.
            var clauseBreaker = set.AddBreakRuleForClauses();

            // Only tokens before the parameter list are searched, so this is the WITH that opens
            // the parameters.
            var paramBreak = fragment.Parameters.GetNonWhitespaceTokensBeforeFragment()
                .FirstTokenOfType(TSqlTokenType.With);

            clauseBreaker.BreakOn(paramBreak);

            _parenthesisedListRuleProvider.AlignListTo(fragment.Parameters, openingParen);
        }

        public void ProvideFor(ColumnMasterKeyParameter fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(OpenMasterKeyStatement fragment)
        {
            // OPEN MASTER KEY is handled by this provider as well, and only has its equals signs
            // aligned.
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
