/*
 * Lays out CREATE and ALTER COLUMN ENCRYPTION KEY statements, each VALUES entry and each parameter
 * inside an entry. The statement handlers break before the value list and align that list to an
 * anchor token: CREATE for a create statement, ADD or DROP for an alter statement. The entry
 * handler finds the enclosing statement on the alignment sets' fragment stack and aligns its
 * parameter list to the same anchor. Each parameter then gets an equals alignment. The list and
 * parenthesis helpers are built with create/alter presets.
 */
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
    internal partial class CreateAlterColumnEncryptionKeyRuleProvider :
        IRuleProvider<CreateColumnEncryptionKeyStatement>,
        IRuleProvider<AlterColumnEncryptionKeyStatement>,
        IRuleProvider<ColumnEncryptionKeyValue>,
        IRuleProvider<ColumnEncryptionKeyValueParameter>
    {

        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateAlterColumnEncryptionKeyRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            // The parenthesised list helper is handed this same list helper, so the value list and
            // the parameter lists share one set of list settings.
            _listRuleProvider = ListRuleProvider.ForCreateAlterStatement(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);

            var parenthesisRuleProvider = ParenthesisRuleProvider.ForCreateAlterStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options, _listRuleProvider, parenthesisRuleProvider);
        }

        public void ProvideFor(CreateColumnEncryptionKeyStatement fragment)
        {
            // The first CREATE token of the statement is the anchor the values are aligned to,
            // even though the break itself falls on the opening parenthesis.
            TSqlParserToken createToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Create);
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            AlignmentSet alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            BreakRule @break = alignmentSet.AddBreakRuleForClauses();

            // The parenthesis is searched among the tokens before the value list, so it is the one
            // that opens the first value.
            TSqlParserToken parenStartingToken = fragment.ColumnEncryptionKeyValues.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.LeftParenthesis);
            @break.BreakOn(parenStartingToken);
            _listRuleProvider.AlignTo(fragment.ColumnEncryptionKeyValues, createToken, true);
        }

        public void ProvideFor(AlterColumnEncryptionKeyStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            BreakRule @break = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();

            // Only tokens before the value list are searched, so ADD or DROP here is the action
            // keyword that introduces the values.
            TSqlParserToken addOrDropToken =
                fragment
                    .ColumnEncryptionKeyValues
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.Add, TSqlTokenType.Drop);
            @break.BreakOn(addOrDropToken);
            _listRuleProvider.AlignTo(fragment.ColumnEncryptionKeyValues, addOrDropToken, true);
        }

        /// <summary>
        /// Lays out the parameters of one VALUES entry inside its parentheses, aligned to the token
        /// the statement aligns the values to: CREATE, or the ADD or DROP of ALTER.
        /// </summary>
        public void ProvideFor(ColumnEncryptionKeyValue fragment)
        {
            // Throws unless a CREATE or ALTER COLUMN ENCRYPTION KEY statement encloses the entry.
            var statement = (ColumnEncryptionKeyStatement)_alignments.FragmentStack.FirstOfTypeOrThrow(typeof(ColumnEncryptionKeyStatement));
            // Accepting CREATE, ADD or DROP lets one search serve both statement kinds and gives
            // the same anchor the statement handlers used.
            TSqlParserToken valuesToken =
                statement
                    .ColumnEncryptionKeyValues
                    .GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.Create, TSqlTokenType.Add, TSqlTokenType.Drop);
            _parenthesisedListRuleProvider.AlignListTo(fragment.Parameters, valuesToken);
        }

        public void ProvideFor(ColumnEncryptionKeyValueParameter fragment)
        {
            // Each parameter's equals sign is aligned within the shared store.
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
