/*
 * Lays out a list of file declarations and the option list inside each one. The outer list always
 * chops between items, and each declaration's options become a parenthesised list aligned to the
 * same token as the outer list.
 */
using System.Collections.Generic;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class FileDeclarationListFormatter
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public FileDeclarationListFormatter(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void AlignFileDeclarations(IList<FileDeclaration> fileDeclarations, TSqlParserToken alignmentToken)
        {
            // The first item is forced onto its own line when opening parentheses chop always;
            // otherwise it follows FirstListItemBreakType. Later items always chop.
            var firstItemBreakType = _options.ParenthesisLayout.OpeningParenthesisBreakType() == BreakType.ChopAlways
                ? BreakType.ChopAlways
                : _options.FirstListItemBreakType;
            var listRuleProvider = new ListRuleProvider(_alignments, _options, firstItemBreakType, BreakType.ChopAlways);
            listRuleProvider.AlignTo(fileDeclarations, alignmentToken, true);

            // A new parenthesis and list provider pair is built for each declaration, configured
            // for parentheses inside a list.
            foreach (var fileDeclaration in fileDeclarations)
            {
                var fileDeclarationParenthesisRuleProvider = ParenthesisRuleProvider.WithinList(_alignments, _options);
                var fileDeclarationListRuleProvider = ListRuleProvider.Parenthesised(_alignments, _options);

                var fileDeclarationListFormatter = new ParenthesisedListRuleProvider(_alignments,
                                                                                     _options,
                                                                                     fileDeclarationListRuleProvider,
                                                                                     fileDeclarationParenthesisRuleProvider);
                // The options are aligned to the token passed in, not to the declaration's own
                // start.
                fileDeclarationListFormatter.AlignListTo(fileDeclaration.Options, alignmentToken);
            }
        }
    }
}
