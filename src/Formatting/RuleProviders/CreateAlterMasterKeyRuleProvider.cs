/*
 * Registers layout rules for the two master key statement types in one shared AlignmentSets
 * collection, which every call adds to. A MasterKeyStatement only gets an equals-sign alignment
 * rule. For ALTER SERVICE MASTER KEY, the password and account are first wrapped into option
 * fragments that start at their keywords. Each option's equals sign is then aligned, and the
 * options are laid out as a list anchored to the WITH keyword, with a clause break before WITH.
 * The list and clause helpers are built once in the constructor over the same sets and options, so
 * their rules land in that same collection.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using TSqlTokenType = Microsoft.SqlServer.TransactSql.ScriptDom.TSqlTokenType;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterMasterKeyRuleProvider : IRuleProvider<MasterKeyStatement>,
        IRuleProvider<AlterServiceMasterKeyStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterMasterKeyRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(MasterKeyStatement fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(AlterServiceMasterKeyStatement fragment)
        {
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
            var options = GetOptions(fragment);
            // An empty option list leaves only the clause alignment, because the WITH lookup below
            // needs at least one option fragment to search backwards from.
            if (options.Any())
            {
                foreach (var option in options)
                {
                    _alignments.AddRuleForEquals(option, _options);
                }

                var def = _alignments.GetOrCreateAlignmentSet(fragment);
                def.SetCollapseForDdl(_options);
                var optionBreaker = def.AddBreakRuleForClauses();
                // WITH is found by scanning the tokens before the first option, and it serves
                // twice: as the anchor the option list aligns to and as the point where the clause
                // breaker splits the line.
                var firstOption = options.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.With);

                _listRuleProvider.AlignTo(options, firstOption, true);
                optionBreaker.BreakOn(firstOption);
            }
        }

        /// <summary>
        /// Wraps the password and account in fragments that start at the OLD_ or NEW_ PASSWORD and
        /// ACCOUNT keywords so they can be aligned like ordinary options.
        /// </summary>
        private static System.Collections.Generic.List<TSqlFragment> GetOptions(
            AlterServiceMasterKeyStatement fragment)
        {
            var options = new System.Collections.Generic.List<TSqlFragment>();
            // Only the WithNewAccount kind uses the NEW_ prefix; every other Kind value yields
            // fragments starting at OLD_PASSWORD and OLD_ACCOUNT.
            var prefix = fragment.Kind == AlterServiceMasterKeyOption.WithNewAccount ? "NEW_" : "OLD_";
            if (fragment.Password != null)
            {
                options.Add(fragment.Password.AsFakeFragmentWithStart(prefix + "PASSWORD"));
            }

            if (fragment.Account != null)
            {
                options.Add(fragment.Account.AsFakeFragmentWithStart(prefix + "ACCOUNT"));
            }

            // Sorting by StartOffset restores source order. If the account is written before the
            // password, the list still begins with the account, even though the password was added
            // first.
            options = options.OrderBy(x => x.StartOffset).ToList();
            return options;
        }
    }
}
