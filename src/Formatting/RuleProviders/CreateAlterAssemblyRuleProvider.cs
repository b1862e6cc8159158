/*
 * Sets up layout rules for CREATE ASSEMBLY and ALTER ASSEMBLY statements and for each assembly
 * option. Both statement handlers run ProvideForCommon first. It takes the statement's alignment
 * set, adds a clause break rule, breaks before FROM, ADD, DROP and WITH, and aligns the option and
 * parameter lists to the leading CREATE or ALTER token. The ALTER handler then aligns the added
 * and dropped file lists to its own ALTER token. The list and clause helpers are built once in the
 * constructor over the same AlignmentSets and LayoutOptions, so every rule they add lands in the
 * collection this provider writes to.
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
    internal class CreateAlterAssemblyRuleProvider : IRuleProvider<CreateAssemblyStatement>, IRuleProvider<AlterAssemblyStatement>,
        IRuleProvider<AssemblyOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterAssemblyRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(CreateAssemblyStatement fragment)
        {
            ProvideForCommon(fragment);
        }

        public void ProvideFor(AlterAssemblyStatement fragment)
        {
            ProvideForCommon(fragment);

            // The file lists are aligned to the ALTER keyword, and each list is touched only when
            // it has entries, so a statement with neither ADD nor DROP files gets no list rules
            // here.
            var alter = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Alter);
            if(fragment.AddFiles.Any())
                _listRuleProvider.AlignTo(fragment.AddFiles, alter);
            if(fragment.DropFiles.Any())
                _listRuleProvider.AlignTo(fragment.DropFiles, alter);
        }

        public void ProvideFor(AssemblyOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        private void ProvideForCommon(AssemblyStatement fragment)
        {
            // Collapse settings and the clause break rule are set on the statement's own alignment
            // set; every later BreakOn call in this method goes through this single rule.
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var lineBreakRule = alignmentSet.AddBreakRuleForClauses();

            var createOrAlter =
                fragment.GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.Create, TSqlTokenType.Alter);
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            var add = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Add);
            var from = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.From);
            // When ADD is present, FROM is searched again among only the tokens before ADD. A FROM
            // that appears after ADD therefore never becomes the statement-level break point.
            if(add != null)
            {
                lineBreakRule.BreakOn(add);
                from = fragment.GetNonWhitespaceTokensBeforeToken(add)
                    .FirstTokenOfType(TSqlTokenType.From);
            }
            if(from != null)
            {
                lineBreakRule.BreakOn(from);
            }

            var drop =
                fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Drop);
            if(drop != null)
            {
                lineBreakRule.BreakOn(drop);
            }

            if (fragment.Options.Any())
            {
                // The WITH token is looked up only when options exist, and the options list is
                // aligned to the CREATE or ALTER keyword rather than to WITH.
                var options = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                lineBreakRule.BreakOn(options);
                _listRuleProvider.AlignTo(fragment.Options, createOrAlter);
            }

            // Parameters are aligned to the same leading keyword as the options.
            if (fragment.Parameters.Any())
                _listRuleProvider.AlignTo(fragment.Parameters, createOrAlter);
        }
    }
}
