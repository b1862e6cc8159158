/*
 * Adds layout rules for CREATE USER and ALTER USER statements. Each entry point finds its leading
 * keyword, has the DDL clause alignment provider align clauses after the first token, and then
 * calls the shared AlignOptions. AlignOptions does nothing when the statement has no user options.
 * Otherwise it sets DDL collapse on the statement's alignment set, breaks before WITH if that
 * token is found, and aligns the option list to the leading keyword.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterUserRuleProvider :
        IRuleProvider<CreateUserStatement>,
        IRuleProvider<AlterUserStatement> 
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;

        public CreateAlterUserRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            // One DDL clause aligner serves both statement kinds.
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(AlterUserStatement fragment)
        {
            var typeToken = FragmentHelpers.GetNonWhitespaceTokens(fragment).FirstTokenOfType(TSqlTokenType.Alter);
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            AlignOptions(fragment, typeToken);
        }

        public void ProvideFor(CreateUserStatement fragment)
        {
            var typeToken = FragmentHelpers.GetNonWhitespaceTokens(fragment).FirstTokenOfType(TSqlTokenType.Create);
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            AlignOptions(fragment, typeToken);
        }

        private void AlignOptions(UserStatement fragment, TSqlParserToken firstToken)
        {
            // Because of this early return, a statement without options gets no alignment set,
            // collapse setting or break rule from this method.
            if(!fragment.UserOptions.Any())
            {
                return;
            }
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var breakRule = alignmentSet.AddBreakRuleForClauses();
            var withToken = FragmentHelpers.GetNonWhitespaceTokens(fragment).FirstTokenOfType(TSqlTokenType.With);
            // The break on WITH is added only when the token is found, but the option list is
            // aligned either way.
            if (withToken!=null )
            {
                breakRule.BreakOn(withToken);
            }
            // firstToken is the CREATE or ALTER keyword passed in by the caller.
            _listRuleProvider.AlignTo(fragment.UserOptions, firstToken, true);
        }
    }
}
