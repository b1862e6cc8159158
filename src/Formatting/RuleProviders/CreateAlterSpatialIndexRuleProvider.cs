/*
 * Builds layout rules for CREATE SPATIAL INDEX statements and for their bounding-box and grid
 * options. The statement handler aligns clauses after the first token and applies DDL collapsing.
 * It then adds line breaks before the first ON, the WITH options list, USING and a trailing
 * filegroup ON, and lays out the parenthesised spatial column against the token that follows ON.
 * The option and parameter handlers each add an equals-sign rule so name = value pairs line up,
 * and the bounding-box handler also lays out its parameter tuple after its equals sign. Every
 * handler writes into the one AlignmentSets passed to the constructor, so the rules pile up there.
 */
using System.Linq;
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
    internal class CreateAlterSpatialIndexRuleProvider :
        IRuleProvider<CreateSpatialIndexStatement>,
        IRuleProvider<BoundingBoxSpatialIndexOption>,
        IRuleProvider<BoundingBoxParameter>,
        IRuleProvider<GridsSpatialIndexOption>,
        IRuleProvider<GridParameter>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        /// <summary>
        /// The helper providers get the same alignments and options, so the rules they add land in
        /// the same sets as this class's own rules.
        /// </summary>
        public CreateAlterSpatialIndexRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateSpatialIndexStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);

            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            // The first ON in the statement is the one that precedes the table name; a filegroup
            // ON, if present, comes later.
            var onToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.On);
            clauseBreaker.BreakOn(onToken);

            // Comments after ON are skipped so that the anchor is the first real token of the
            // target, not a comment.
            var indexingScheme = fragment.GetNonWhitespaceTokensAfterToken(onToken, false).FirstNonComment();
            _parenthesisRuleProvider.AlignTo(fragment.SpatialColumnName, indexingScheme);

            // FormatOptions is called only when options exist, so the WITH token it searches for
            // is present.
            if (fragment.SpatialIndexOptions.Any())
                FormatOptions(fragment, clauseBreaker);

            if (fragment.SpatialIndexingScheme != SpatialIndexingSchemeType.None)
            {
                // USING is matched by its identifier text and is looked up only when an indexing
                // scheme is given, because with the None scheme the statement has no USING.
                var usingToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("USING");
                clauseBreaker.BreakOn(usingToken);
            }

            if (fragment.OnFileGroup != null)
            {
                // When OnFileGroup is set the statement holds a second ON; searching from the end
                // finds that one rather than the table's ON. For "ON t(g) ... ON fg" the break
                // goes before "ON fg".
                var lastOnToken = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.On);
                clauseBreaker.BreakOn(lastOnToken);
            }
        }

        public void ProvideFor(BoundingBoxSpatialIndexOption fragment)
        {
            var assignmentToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.EqualsSign);
            _alignments.AddRuleForEquals(assignmentToken, _options);

            var bboxTupleProvider = new ListRuleProvider(_alignments, _options, null, null, null, true);

            // The bounding-box values are laid out as a list anchored on the option's equals sign.
            bboxTupleProvider.AlignTo(fragment.BoundingBoxParameters, assignmentToken, true);
        }

        public void ProvideFor(BoundingBoxParameter fragment)
        {
            // Each parameter gets its own equals rule, so a parameter written as name = value
            // aligns on its equals sign.
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(GridsSpatialIndexOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(GridParameter fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        private void FormatOptions(CreateSpatialIndexStatement fragment, BreakRule clauseBreaker)
        {
            var optionsToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
            // Keep 'with (' on the same line
            _alignments.GetOrCreateAlignmentSet(optionsToken).SetWhitespace(0, true, true, false);
            // The break goes before WITH, while the whitespace rule above keeps the opening
            // parenthesis on the same line as WITH.
            clauseBreaker.BreakOn(optionsToken);
            foreach (var option in fragment.SpatialIndexOptions)
                _alignments.AddRuleForEquals(option, _options);

            // The option list is aligned inside its parentheses relative to WITH, after every
            // option has been given its equals rule.
            _parenthesisedListRuleProvider.AlignListTo(fragment.SpatialIndexOptions, optionsToken);
        }
    }
}
