/*
 * Adds break and alignment rules for ALTER DATABASE and its variant statements. The base statement
 * handler aligns clauses after the first token and breaks before the token that follows the
 * database name or CURRENT. The variant handlers add clause breaks before keywords such as TO,
 * CONTAINS and WITH. They also add equals-sign rules for name changes and option assignments, and
 * list or parenthesised-list alignment for file declarations and options. Clause breakers come
 * from CreateClauseBreaker, which gets or creates the fragment's alignment set, applies the DDL
 * collapse setting and adds a clause break rule.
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
    internal class AlterDatabaseRuleProvider : IRuleProvider<AlterDatabaseStatement>,
        IRuleProvider<AlterDatabaseModifyNameStatement>, IRuleProvider<AlterDatabaseAddFileStatement>,
        IRuleProvider<AlterDatabaseModifyFileStatement>, IRuleProvider<AlterDatabaseAddFileGroupStatement>,
        IRuleProvider<AlterDatabaseSetStatement>, IRuleProvider<AlterDatabaseScopedConfigurationSetStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly FileDeclarationListFormatter _fileDeclarationListFormatter;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public AlterDatabaseRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _fileDeclarationListFormatter = new FileDeclarationListFormatter(_alignments, _options);
        }

        public void ProvideFor(AlterDatabaseStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            AddLineAfterDatabaseName(fragment);
        }

        public void ProvideFor(AlterDatabaseModifyNameStatement fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(AlterDatabaseAddFileStatement fragment)
        {
            // File declarations are aligned to the ADD keyword.
            var firstToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Add);
            _fileDeclarationListFormatter.AlignFileDeclarations(fragment.FileDeclarations, firstToken);

            // The TO FILEGROUP clause is optional; without it there is no TO token to break on, so
            // no breaker is created.
            if (fragment.FileGroup != null)
            {
                var breaker = CreateClauseBreaker(fragment);
                var toBreakOn = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.To);
                breaker.BreakOn(toBreakOn);
            }
        }

        public void ProvideFor(AlterDatabaseModifyFileStatement fragment)
        {
            // Unlike the other handlers, this one builds fresh parenthesis and list providers on
            // every call using plain constructors rather than the create/alter factories, and
            // aligns the file's options to MODIFY.
            var parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            var parenthesisedListRuleProvider =
                new ParenthesisedListRuleProvider(_alignments, _options, parenthesisRuleProvider: parenthesisRuleProvider);
            var modifyToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("MODIFY");
            parenthesisedListRuleProvider.AlignListTo(fragment.FileDeclaration.Options, modifyToken);
        }

        public void ProvideFor(AlterDatabaseAddFileGroupStatement fragment)
        {
            var breaker = CreateClauseBreaker(fragment);
            // CONTAINS is only looked for when one of these two flags is set; otherwise the
            // breaker is created but gets no break.
            if (fragment.ContainsFileStream || fragment.ContainsMemoryOptimizedData)
            {
                var containsToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Contains);
                breaker.BreakOn(containsToken);
            }
        }

        public void ProvideFor(AlterDatabaseSetStatement fragment)
        {
            // The breaker is created even without a termination clause, so the collapse setting is
            // always applied to this statement.
            var breaker = CreateClauseBreaker(fragment);

            var setToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Set);
            foreach (var option in fragment.Options)
            {
                // Every equals sign inside each option gets its own rule, not only the first one,
                // so options with several assignments align each of them.
                foreach (var token in
                         option.GetNonWhitespaceTokens().AllOfType(TSqlTokenType.EqualsSign))
                {
                    _alignments.AddRuleForEquals(token, _options);
                }
            }

            _listRuleProvider.AlignTo(fragment.Options, setToken, true);

            // Termination holds the trailing WITH clause, e.g. WITH ROLLBACK IMMEDIATE; when it is
            // present, the clause breaks before its WITH.
            if (fragment.Termination != null)
            {
                var withToken = fragment.Termination.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                breaker.BreakOn(withToken);
            }
        }

        public void ProvideFor(AlterDatabaseScopedConfigurationSetStatement fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        /// <summary>
        /// Breaks before the first non-comment token after the name, so for ALTER DATABASE db SET
        /// ... the line breaks before SET.
        /// </summary>
        private void AddLineAfterDatabaseName(AlterDatabaseStatement fragment)
        {
            var databaseNameOrCurrentToken = GetDatabaseNameOrCurrentToken(fragment);
            var tokenAfterName = fragment.GetNonWhitespaceTokensAfterToken(databaseNameOrCurrentToken).FirstNonComment();

            CreateClauseBreaker(fragment).BreakOn(tokenAfterName);
        }

        /// <summary>
        /// A null DatabaseName is handled as the CURRENT form, with the CURRENT keyword used in
        /// place of a name; otherwise the name's last non-comment token is found by scanning its
        /// tokens in reverse.
        /// </summary>
        private static TSqlParserToken GetDatabaseNameOrCurrentToken(AlterDatabaseStatement fragment)
        {
            return fragment.DatabaseName == null
                ? fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Current)
                : fragment.DatabaseName.GetNonWhitespaceTokensReversed().FirstNonComment();
        }

        /// <summary>
        /// Shared by the handlers so that every clause breaker gets the same DDL collapse setting
        /// on its alignment set.
        /// </summary>
        private BreakRule CreateClauseBreaker(TSqlFragment fragment)
        {
            var alignment = _alignments.GetOrCreateAlignmentSet(fragment);
            alignment.SetCollapseForDdl(_options);
            return alignment.AddBreakRuleForClauses();
        }
    }
}
