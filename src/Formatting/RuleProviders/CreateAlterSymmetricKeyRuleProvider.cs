/*
 * Adds layout rules for symmetric key statements: CREATE, ALTER and OPEN SYMMETRIC KEY, plus the
 * key options and crypto mechanisms they contain. The CREATE and ALTER methods add only clause
 * breaks and list alignment. Clause alignment after the first token comes from the
 * SymmetricKeyStatement method, while OPEN adds both kinds of rule itself. Key options and crypto
 * mechanisms each get equals-sign alignment through their own methods.
 */
#region using

using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

#endregion

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterSymmetricKeyRuleProvider
        : IRuleProvider<CreateSymmetricKeyStatement>,
            IRuleProvider<AlterSymmetricKeyStatement>,
            IRuleProvider<SymmetricKeyStatement>,
            IRuleProvider<OpenSymmetricKeyStatement>,
            IRuleProvider<KeyOption>,
            IRuleProvider<CryptoMechanism>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;

        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterSymmetricKeyRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(CreateSymmetricKeyStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            // Only CREATE applies the DDL collapse setting; the ALTER and OPEN methods do not.
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            if (fragment.Owner != null)
            {
                var ownerStart = fragment.Owner.GetNonWhitespaceTokensBeforeFragment().FirstNonComment()
                    .IfOfType(TSqlTokenType.Authorization);
                clauseBreaker.BreakOn(ownerStart);
            }

            if (fragment.Provider != null)
            {
                // FROM is searched for only among the tokens before the provider, so the break
                // lands on the FROM that introduces the provider clause.
                var providerStart = fragment.Provider.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.From);
                clauseBreaker.BreakOn(providerStart);
            }

            if (fragment.KeyOptions.Any())
            {
                // This breaks before WITH and aligns the key option list to that WITH token. Each
                // option also gets equals alignment through the KeyOption method.
                var optionsStart = fragment.KeyOptions.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.With);
                clauseBreaker.BreakOn(optionsStart);
                _listRuleProvider.AlignTo(fragment.KeyOptions, optionsStart, true);
            }

            if (fragment.EncryptingMechanisms.Any())
            {
                // The break goes before ENCRYPTION, so the ENCRYPTION BY clause starts its own
                // line. The mechanism list itself gets no list alignment here, unlike in the ALTER
                // method.
                var encryptStart = fragment.EncryptingMechanisms.GetNonWhitespaceTokensBeforeFragment().FirstIdentifierToken("ENCRYPTION");
                clauseBreaker.BreakOn(encryptStart);
            }
        }

        public void ProvideFor(AlterSymmetricKeyStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            // ALTER runs without an emptiness check. The first ADD or DROP token before the
            // mechanisms is taken as the clause start, and the mechanism list is aligned to that
            // token.
            var encryptionStart = fragment.EncryptingMechanisms.GetNonWhitespaceTokensBeforeFragment()
                .FirstTokenOfType(TSqlTokenType.Add, TSqlTokenType.Drop);
            clauseBreaker.BreakOn(encryptionStart);
            _listRuleProvider.AlignTo(fragment.EncryptingMechanisms, encryptionStart, true);
        }

        public void ProvideFor(SymmetricKeyStatement fragment)
        {
            // Clause alignment for CREATE and ALTER statements is added only here; their own
            // methods above do not call AlignAfterFirstToken.
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
        }

        public void ProvideFor(OpenSymmetricKeyStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // The break lands on the DECRYPTION keyword that precedes the mechanism, so the
            // DECRYPTION BY clause starts its own line after the key name.
            var decryptionStart = fragment.DecryptionMechanism.GetNonWhitespaceTokensBeforeFragment()
                .FirstIdentifierToken("DECRYPTION");

            clauseBreaker.BreakOn(decryptionStart);
        }

        public void ProvideFor(KeyOption fragment)
        {
            // KeyOption and CryptoMechanism fragments get the same equals-sign alignment through
            // the shared alignments collection.
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(CryptoMechanism fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
