/*
 * Sets up layout rules for CREATE and ALTER ASYMMETRIC KEY statements. Both paths first align the
 * clauses after the statement's first token. CREATE also collapses the statement for DDL, breaks
 * before FROM when a key source exists, and breaks before the first WITH. When a password is
 * present, it breaks before the ENCRYPTION identifier, and each of these parts gets an equals
 * rule. ALTER adds its break rule only when a password option exists, and it does not call
 * SetCollapseForDdl. GetPasswordOptions wraps each password into a fake fragment; the fragments
 * get equals rules and are laid out as a parenthesised list aligned to WITH.
 */
using System.Collections.Generic;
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
    internal class CreateAlterAsymmetricKeyRuleProvider : IRuleProvider<CreateAsymmetricKeyStatement>,
        IRuleProvider<AlterAsymmetricKeyStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateAlterAsymmetricKeyRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateAsymmetricKeyStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var alignments = _alignments.GetOrCreateAlignmentSet(fragment);
            alignments.SetCollapseForDdl(_options);
            var lineBreakRule = alignments.AddBreakRuleForClauses();

            if (fragment.KeySource != null)
            {
                var from = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.From);
                lineBreakRule.BreakOn(from);
                // The equals rule is applied to the key source alone, separately from the
                // whole-statement rule added for WITH below.
                _alignments.AddRuleForEquals(fragment.KeySource, _options);
            }

            // This first WITH in the statement gets the line break, and the equals rule then
            // covers the entire statement fragment.
            var algorithm = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
            if (algorithm != null)
            {
                lineBreakRule.BreakOn(algorithm);
                _alignments.AddRuleForEquals(fragment, _options);
            }

            if (fragment.Password != null)
            {
                // The password value is wrapped in a fake fragment that starts at the PASSWORD
                // keyword. The ENCRYPTION identifier is then found among the tokens before that
                // fragment, so the break falls before ENCRYPTION while the equals rule covers only
                // the PASSWORD part.
                var fragmentWithoutPassword = fragment.Password.AsFakeFragmentWithStart("PASSWORD");
                var encryption = fragmentWithoutPassword.GetNonWhitespaceTokensBeforeFragment()
                    .FirstIdentifierToken("ENCRYPTION");
                lineBreakRule.BreakOn(encryption);
                _alignments.AddRuleForEquals(fragmentWithoutPassword, _options);
            }
        }

        public void ProvideFor(AlterAsymmetricKeyStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var passwordOptions = GetPasswordOptions(fragment);
            if (passwordOptions.Any())
            {
                // The break rule is created only inside this branch, so an ALTER with no password
                // clause gets clause alignment and nothing else from this method.
                var lineBreakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
                var with = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                lineBreakRule.BreakOn(with);
                foreach (var passwordOption in passwordOptions)
                {
                    _alignments.AddRuleForEquals(passwordOption, _options);
                }
                // Both the break and the list alignment use the same WITH token, which ties the
                // password options under it.
                _parenthesisedListRuleProvider.AlignListTo(passwordOptions, with);
            }
        }

        /// <summary>
        /// Builds zero, one or two fake fragments, one per password that is set, each starting at
        /// its DECRYPTION or ENCRYPTION keyword. Sorting by StartOffset keeps source order. If
        /// ENCRYPTION is written before DECRYPTION, ENCRYPTION comes first even though it is added
        /// second. When neither password is set, the result is an empty list.
        /// </summary>
        private static List<TSqlFragment> GetPasswordOptions(AlterAsymmetricKeyStatement fragment)
        {
            List<TSqlFragment> options = new List<TSqlFragment>();

            if (fragment.DecryptionPassword != null)
            {
                var decryptionOption = fragment.DecryptionPassword.AsFakeFragmentWithStart("DECRYPTION");
                options.Add(decryptionOption);
            }

            if (fragment.EncryptionPassword != null)
            {
                var encryptionOption = fragment.EncryptionPassword.AsFakeFragmentWithStart("ENCRYPTION");
                options.Add(encryptionOption);
            }

            return options.OrderBy(x => x.StartOffset).ToList();
        }
    }
}
