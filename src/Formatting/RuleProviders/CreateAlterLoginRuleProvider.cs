/*
 * Registers layout rules for CREATE LOGIN and ALTER LOGIN. The two statement handlers give each
 * statement's alignment set DDL collapse settings and a clause break rule. Handlers for the nested
 * login source and ALTER LOGIN action fragments then find the enclosing statement on FragmentStack
 * and fetch its breaker named Clause. They add breaks at WITH, ADD or DROP. Because they use
 * GetAlignmentSet rather than creating the set, they rely on the statement's handler having run
 * first.
 */
using System.Collections.Generic;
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
    internal class CreateAlterLoginRuleProvider :
        IRuleProvider<CreateLoginStatement>,
        IRuleProvider<AlterLoginStatement>,
        IRuleProvider<PasswordCreateLoginSource>,
        IRuleProvider<WindowsCreateLoginSource>,
        IRuleProvider<AlterLoginAddDropCredentialStatement>,
        IRuleProvider<AlterLoginOptionsStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterLoginRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(CreateLoginStatement fragment)
        {
            var statementAlignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            statementAlignmentSet.SetCollapseForDdl(_options);
            statementAlignmentSet.AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
        }

        public void ProvideFor(AlterLoginStatement fragment)
        {
            var statementAlignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            statementAlignmentSet.SetCollapseForDdl(_options);
            statementAlignmentSet.AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);
        }

        public void ProvideFor(PasswordCreateLoginSource fragment)
        {
            // The password is wrapped in a fake fragment starting at PASSWORD, so PASSWORD = '...'
            // gets the equals rule and can join the option list below.
            var passwordFragment = fragment.Password.AsFakeFragmentWithStart("PASSWORD");
            _alignments.AddRuleForEquals(passwordFragment, _options);

            if (fragment.Options.Any())
            {
                // FirstOfType may yield null, in which case only the equals rule is added; the
                // other nested handlers use FirstOfTypeOrThrow instead.
                var createLoginStatement = _alignments.FragmentStack.FirstOfType<CreateLoginStatement>();
                if (createLoginStatement != null)
                {
                    var statementClauseBreaker =
                        _alignments.GetAlignmentSet(createLoginStatement).GetBreakerWithName("Clause");
                    // WITH is searched after the login name, where the option list begins.
                    var token = createLoginStatement.Name.GetNonWhitespaceTokensAfterFragment()
                        .FirstTokenOfType(TSqlTokenType.With);
                    statementClauseBreaker.BreakOn(token);

                    // PASSWORD goes first, so CREATE LOGIN l WITH PASSWORD = 'p', CHECK_POLICY =
                    // ON gives a two-item list anchored at WITH.
                    var allOptions = new List<TSqlFragment>{passwordFragment};
                    allOptions.AddRange(fragment.Options);
                    _listRuleProvider.AlignTo(allOptions, token, true);
                }
            }
        }

        public void ProvideFor(WindowsCreateLoginSource fragment)
        {
            // Only a Windows source with options breaks at its WITH; without options nothing is
            // added.
            if (fragment.Options.Any())
            {
                var statement = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(CreateLoginStatement));
                var statementClauseBreaker = _alignments.GetAlignmentSet(statement).GetBreakerWithName("Clause");
                var token = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                statementClauseBreaker.BreakOn(token);
            }
        }

        public void ProvideFor(AlterLoginAddDropCredentialStatement fragment)
        {
            var statement = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(AlterLoginStatement));
            var statementClauseBreaker = _alignments.GetAlignmentSet(statement).GetBreakerWithName("Clause");

            // IsAdd picks the keyword: an added credential breaks at ADD, otherwise at the first
            // DROP token.
            if (fragment.IsAdd)
            {
                var addToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Add);
                statementClauseBreaker.BreakOn(addToken);
            }
            else
            {
                var dropToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Drop);
                statementClauseBreaker.BreakOn(dropToken);
            }
        }

        public void ProvideFor(AlterLoginOptionsStatement fragment)
        {
            // Only two or more options break at WITH and align to it; a single option adds no rule
            // here.
            if (fragment.Options.Count > 1)
            {
                var statement = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(AlterLoginStatement));
                var statementClauseBreaker = _alignments.GetAlignmentSet(statement).GetBreakerWithName("Clause");
                var withToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                statementClauseBreaker.BreakOn(withToken);

                _listRuleProvider.AlignTo(fragment.Options, withToken, true);
            }
        }
    }
}
