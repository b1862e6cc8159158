/*
 * Builds layout rules for CREATE and ALTER DATABASE ENCRYPTION KEY statements. The
 * DatabaseEncryptionKeyStatement overload creates the statement's alignment set and makes it
 * collapse under the DDL options. It then adds a clause break rule, aligns clauses after the first
 * token, aligns the first equals sign, and breaks before ENCRYPTION when an encryptor is present.
 * The Create and Alter overloads create no set of their own. Instead they fetch the breaker named
 * "Clause" from the set of the nearest DatabaseEncryptionKeyStatement on the fragment stack and
 * add one more break point, so they depend on that set and breaker already existing.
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
    // CREATE / ALTER DATABASE ENCRYPTION KEY                       CreateDatabaseEncryptionKeyStatement/AlterDatabaseEncryptionKeyStatement/DatabaseEncryptionKeyStatement
    // -------------------------------------------------------------------------------------------------------
    // Rules created from this RuleProvider:
    //
    // Alignment Set #1       DatabaseEncryptionKeyStatement
    //   Rules:
    //      (rule created in?) - collapse if doesn't fit onto one line
    //      (AllRules)         - clauses on single line
    //                         - the = sign is aligned
    //                         - the ENCRYPTION BY clause breaks if it exists
    //
    // CreateDatabaseEncryptionKeyStatement breaks the clauses on WITH.
    // AlterDatabaseEncryptionKeyStatement breaks the clauses on REGENERATE if an algorithm is given.
    
    internal class CreateAlterDatabaseEncryptionKeyRuleProvider
        : IRuleProvider<DatabaseEncryptionKeyStatement>,
            IRuleProvider<CreateDatabaseEncryptionKeyStatement>, IRuleProvider<AlterDatabaseEncryptionKeyStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
            
        public CreateAlterDatabaseEncryptionKeyRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            // Shared DDL clause aligner, built once per provider and reused for every statement
            // passed to the first overload.
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(alignments, options);
        }

        public void ProvideFor(DatabaseEncryptionKeyStatement fragment) // Create/Alter DatabaseEncryptionKey
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            // Kept so the optional ENCRYPTION BY break below is added to the same rule as the
            // other clauses.
            var clauseRule = alignmentSet.AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // Searches the whole statement's tokens, so the first equals sign wins; in WITH
            // ALGORITHM = AES_256 that is the one after ALGORITHM.
            var encryptionWithToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.EqualsSign);
            _alignments.AddRuleForEquals(encryptionWithToken, _options);

            // optional break
            if (fragment.Encryptor != null)
            {
                // Only tokens before the encryptor fragment are scanned. For ENCRYPTION BY SERVER
                // CERTIFICATE Cert, the break therefore lands before the ENCRYPTION keyword that
                // introduces the encryptor.
                var encryptionClauseToken = fragment.Encryptor.GetNonWhitespaceTokensBeforeFragment()
                    .FirstIdentifierToken("ENCRYPTION");
                clauseRule.BreakOn(encryptionClauseToken);
            }
        }

        public void ProvideFor(CreateDatabaseEncryptionKeyStatement fragment)
        {
            // FirstOfTypeOrThrow throws when no DatabaseEncryptionKeyStatement is on the fragment
            // stack, so this overload only works while such a statement is being walked.
            var databaseEncryptionKey = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(DatabaseEncryptionKeyStatement));
            var clauseBreaker = _alignments.GetAlignmentSet(databaseEncryptionKey).GetBreakerWithName("Clause");
            var withToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
            clauseBreaker.BreakOn(withToken);
        }

        public void ProvideFor(AlterDatabaseEncryptionKeyStatement fragment)
        {
            var databaseEncryptionKey = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(DatabaseEncryptionKeyStatement));
            var clauseBreaker = _alignments.GetAlignmentSet(databaseEncryptionKey).GetBreakerWithName("Clause");
            // With Algorithm None nothing is added here, so the statement keeps only the breaks
            // set up by the base overload.
            if (fragment.Algorithm != DatabaseEncryptionKeyAlgorithm.None)
            {
                var keyOptionToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("REGENERATE");
                clauseBreaker.BreakOn(keyOptionToken);
            }
        }
    }
}
