/*
 * Lays out CREATE and ALTER CRYPTOGRAPHIC PROVIDER statements through one shared routine. Each
 * handler passes the statement, its name and its file literal. The routine collapses the DDL,
 * aligns clauses after the first token and breaks before the FROM that follows the name. When a
 * file is given, it also aligns the equals sign before that file.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterCryptographicProviderRuleProvider :
        IRuleProvider<CreateCryptographicProviderStatement>,
        IRuleProvider<AlterCryptographicProviderStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterCryptographicProviderRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(CreateCryptographicProviderStatement fragment)
        {
            DoCommonFormatting(fragment, fragment.Name, fragment.File);
        }

        public void ProvideFor(AlterCryptographicProviderStatement fragment)
        {
            DoCommonFormatting(fragment, fragment.Name, fragment.File);
        }

        /// <summary>
        /// The name is used without a null check, so each caller must supply one; only the file may
        /// be null.
        /// </summary>
        private void DoCommonFormatting(TSqlFragment fragment, Identifier name, Literal file)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            BreakRule @break = alignmentSet.AddBreakRuleForClauses();

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // FROM is searched in the tokens after the name, so the break lands on the keyword
            // that introduces the file clause.
            TSqlParserToken fromToken = name.GetNonWhitespaceTokensAfterFragment().FirstTokenOfType(TSqlTokenType.From);
            @break.BreakOn(fromToken);

            if (file != null)
            {
                // Only the nearest non-comment token before the file literal is taken, and
                // IfOfType checks that it is an equals sign before the equals rule is added.
                TSqlParserToken equalsToken = file.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.EqualsSign);
                _alignments.AddRuleForEquals(equalsToken, _options);
            }
        }
    }
}
