/*
 * Lays out a RECEIVE statement in its own alignment set, which collapses by the DDL layout
 * settings. It creates the clause break rule and aligns the statement after its first token. It
 * aligns TOP and the select list to the RECEIVE keyword. It breaks before FROM, and also before
 * INTO and WHERE when those parts are present, and adds an equals alignment near WHERE.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class ReceiveRuleProvider : IRuleProvider<ReceiveStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public ReceiveRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            // TOP's parentheses use a tabbed closing parenthesis alignment here.
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options,
                closingParenthesisAlignment: ClosingParenthesisAlignment.Tabbed);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
}

        public void ProvideFor(ReceiveStatement fragment)
        {       
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);

            var breakRule = alignmentSet.AddBreakRuleForClauses();

            // RECEIVE is matched as an identifier token by its text, not by a keyword token type.
            var receiveToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("RECEIVE");
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // Top, Into and Where are optional and are null-checked. FROM and the queue are always
            // processed.
            if (fragment.Top != null)
            {
                _parenthesisRuleProvider.AlignTo(fragment.Top, receiveToken);
            }

            _listRuleProvider.AlignTo(fragment.SelectElements, receiveToken);

            // FROM is the first non-comment token before the queue, kept only if IfOfType matches
            // From.
            var fromToken =
                fragment.Queue.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.From);
            breakRule.BreakOn(fromToken);

            if (fragment.Into != null)
            {
                var intoToken =
                    fragment.Into.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Into);
                breakRule.BreakOn(intoToken);
            }

            if (fragment.Where != null)
            {
                var whereToken = fragment.Where.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.Where);
                breakRule.BreakOn(whereToken);

                // This looks at the token just before the WHERE condition and passes it to
                // AddRuleForEquals only through the IfOfType filter for EqualsSign.
                var equalsToken = fragment.Where
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.EqualsSign);
                _alignments.AddRuleForEquals(equalsToken, _options);
            }
        }
    }
}
