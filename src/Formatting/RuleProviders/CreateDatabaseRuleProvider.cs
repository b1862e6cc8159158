/*
 * Registers layout rules for CREATE DATABASE statements and their file declaration options. The
 * statement handler builds a DDL-collapsed alignment set with a clause break rule and aligns the
 * span from the database name to the last non-comment token. It then adds break points only for
 * the optional clauses present: ON with its file groups, FOR ATTACH, LOG ON, COLLATE, and WITH
 * options. The private helpers receive that one clause breaker, so every break belongs to the same
 * rule. File groups are listed under ON, and each group's file declarations are aligned by the
 * shared file declaration formatter.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateDatabaseRuleProvider : IRuleProvider<CreateDatabaseStatement>,
        IRuleProvider<FileDeclarationOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly FileDeclarationListFormatter _fileDeclarationListFormatter;
        private readonly LayoutOptions _options;
        
        public CreateDatabaseRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _fileDeclarationListFormatter = new FileDeclarationListFormatter(_alignments, _options);
        }

        public void ProvideFor(CreateDatabaseStatement fragment)
        {
            var set = _alignments.GetOrCreateAlignmentSet(fragment);
            set.SetCollapseForDdl(_options);

            var clauseBreaker = set.AddBreakRuleForClauses();
            
            // The first CREATE token is the primary anchor for the clause alignment.
            var firstToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Create);
            // Looks at the first non-comment token just before the database name and keeps it only
            // if it is DATABASE; otherwise ifExistToken is null and the alignment below falls back
            // to CREATE.
            var firstNonCommentTokenBeforeContainment = fragment.DatabaseName.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();
            var ifExistToken = firstNonCommentTokenBeforeContainment.IfOfType(TSqlTokenType.Database);

            // The aligned range runs from the database name's first identifier to the statement's
            // last non-comment token, anchored on CREATE and on DATABASE (or on CREATE again when
            // no DATABASE token was found).
            _clauseAlignmentRuleProvider.AlignTo(new TokenRange(fragment.DatabaseName.GetNonWhitespaceTokens().FirstIdentifierToken(), fragment.GetNonWhitespaceTokensReversed().FirstNonComment()), firstToken, ifExistToken ?? firstToken);

            // Containment is optional, so its equals sign is aligned only when the clause is
            // present.
            if (fragment.Containment != null)
                _alignments.AddRuleForEquals(fragment.Containment, _options);

            var fileGroups = fragment.FileGroups;
            if (fileGroups.Any())
            {
                // The search starts after the database name, so the first ON that follows the name
                // is the file group clause keyword.
                var onKeyword = fragment.DatabaseName.GetNonWhitespaceTokensAfterFragment()
                    .FirstTokenOfType(TSqlTokenType.On);
                clauseBreaker.BreakOn(onKeyword);

                AlignFileGroups(fileGroups, onKeyword);

                // FOR ATTACH is only looked for inside the file group branch, because the helper
                // searches for FOR after the file group list.
                if (fragment.AttachMode != AttachMode.None)
                    AlignForAttach(fileGroups, clauseBreaker);
            }

            var logDefinitions = fragment.LogOn;
            if (logDefinitions.Any())
            {
                AlignLogOn(logDefinitions, clauseBreaker);
            }

            if (fragment.Collation != null)
            {
                // IfOfType limits the break to a COLLATE token that directly precedes the
                // collation.
                clauseBreaker.BreakOn(
                    fragment.Collation.GetNonWhitespaceTokensBeforeFragment().FirstNonComment()
                        .IfOfType(TSqlTokenType.Collate));
            }

            if (fragment.Options.Any())
            {
                var optionsWithComma = fragment.Options
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.With);
                // The WITH token gets its own alignment set with whitespace set to 0 before it
                // becomes a clause break point.
                _alignments.GetOrCreateAlignmentSet(optionsWithComma).SetWhitespace(0, true);

                clauseBreaker.BreakOn(optionsWithComma);
            }
        }

        private void AlignFileGroups(IList<FileGroupDefinition> fileGroupDefinitions, TSqlParserToken onKeyword)
        {
            // File groups use a separate list provider built with BreakType.Never,
            // BreakType.ChopAlways and a false flag, and the list is aligned to the ON keyword.
            var fileGroupListFormatter = new ListRuleProvider(_alignments, _options,
                BreakType.Never, BreakType.ChopAlways, false);
            fileGroupListFormatter.AlignTo(fileGroupDefinitions, onKeyword, true);

            foreach (var fileGroupDefinition in fileGroupDefinitions)
            {
                // Each group's file declarations align under that group's first non-comment token.
                var fileGroupNameToken = fileGroupDefinition.GetNonWhitespaceTokens().FirstNonComment();
                _fileDeclarationListFormatter.AlignFileDeclarations(fileGroupDefinition.FileDeclarations,
                    fileGroupNameToken);
            }
        }

        private void AlignLogOn(IList<FileDeclaration> logOnDefinitions, BreakRule clauseBreaker)
        {
            // The LOG identifier before the log definitions is both the clause break point and the
            // anchor for the log file declarations.
            var logKeyword = logOnDefinitions.GetNonWhitespaceTokensBeforeFragment()
                .FirstIdentifierToken("LOG");
            clauseBreaker.BreakOn(logKeyword);

            _fileDeclarationListFormatter.AlignFileDeclarations(logOnDefinitions, logKeyword);
        }
        
        private void AlignForAttach(IList<FileGroupDefinition> fileGroupDefinitions, BreakRule clauseBreaker)
        {
            // Searches after the file group list for the FOR of FOR ATTACH, then gives it the same
            // zero-whitespace set and clause break as WITH.
            var forAttachKeyword = fileGroupDefinitions.GetNonWhitespaceTokensAfterFragment()
                .FirstTokenOfType(TSqlTokenType.For);
            _alignments.GetOrCreateAlignmentSet(forAttachKeyword).SetWhitespace(0, true);
            clauseBreaker.BreakOn(forAttachKeyword);
        }

        public void ProvideFor(FileDeclarationOption fragment)
        {
            // File declaration options such as NAME = or SIZE = only get their equals signs
            // aligned.
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
