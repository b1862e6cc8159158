/*
 * Lays out a variable assignment. It adds the equals rule and a clause break rule to the
 * fragment's alignment set. When an equals sign exists, it picks the token before or after that
 * sign to break on, then left-aligns that token to tokenToAlignTo with a one-tab indent.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;

namespace Format.Engine.Formatting.RuleProviders.Common
{
    internal class VariableAssignmentRuleProvider
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        public VariableAssignmentRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void Align(TSqlFragment fragment, TSqlParserToken tokenToAlignTo)
        {
            _alignments.AddRuleForEquals(fragment, _options);

            // BreakAssignmentIfLong chooses ChopIfLong. Otherwise every assignment is chopped.
            var breakType = _options.BreakAssignmentIfLong ? BreakType.ChopIfLong : BreakType.ChopAlways;
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(breakType, "Clause", 0);

            var tokenToBreakOn = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.EqualsSign);
            // With no equals sign, only the break rule remains, and no break token is attached to
            // it.
            if (tokenToBreakOn != null)
            {
                var preferredTokenToBreakOn = fragment.GetNonWhitespaceTokensAfterToken(tokenToBreakOn).FirstNonComment();
                // PreferBreakBeforeEquals chooses between the "=" token and the first non-comment
                // token after it. The chosen token receives both the break and the indented
                // alignment.
                var tokenToBreakOnWithPreferredBreakOption = _options.PreferBreakBeforeEquals.PreferBreakToken(tokenToBreakOn, preferredTokenToBreakOn);
                breakRule.BreakOn(tokenToBreakOnWithPreferredBreakOption);
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(tokenToBreakOnWithPreferredBreakOption);
                alignmentSet.SetRelativeAlignment(tokenToAlignTo, AlignmentType.LeftAligned);
                alignmentSet.IndentByTab(_options);
            }
        }
    }
}
