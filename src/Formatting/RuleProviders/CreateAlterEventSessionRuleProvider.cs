/*
 * Sets up line-break and alignment rules for CREATE and ALTER EVENT SESSION statements and their
 * event, target, option and SET-parameter parts. The EventSessionStatement handler creates the
 * statement's alignment set and clause break rule. The ALTER, event and target handlers find the
 * enclosing EventSessionStatement on the fragment stack, which throws if there is none. They then
 * fetch the breaker named "Clause" from its alignment set, so that set must already exist. List
 * and parenthesis layout is delegated to helper providers that share this provider's alignment
 * sets and options.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterEventSessionRuleProvider : IRuleProvider<EventSessionStatement>,
                                                         IRuleProvider<AlterEventSessionStatement>,
                                                         IRuleProvider<SessionOption>,
                                                         IRuleProvider<EventDeclaration>,
                                                         IRuleProvider<TargetDeclaration>,
                                                         IRuleProvider<EventDeclarationSetParameter>
    {
        private readonly AlignmentSets _alignments;
        /// <summary>
        /// Uses the DDL variant, so clauses line up the way other DDL statements do.
        /// </summary>
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public CreateAlterEventSessionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        /// <summary>
        /// Breaks before ON, each ADD EVENT / ADD TARGET list and WITH, and aligns each list under
        /// the CREATE or ALTER keyword.
        /// </summary>
        public void ProvideFor(EventSessionStatement fragment)
        {
            // Anchor for the ADD lists, so wrapped declarations line up under the statement's
            // first keyword.
            var startToken = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Create, TSqlTokenType.Alter);

            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);

            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreak = alignmentSet.AddBreakRuleForClauses();

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // For example, "CREATE EVENT SESSION s ON SERVER" puts "ON SERVER" on its own line.
            var statementToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.On);
            clauseBreak.BreakOn(statementToken);

            // Each ADD list is handled only when present. Its break goes before the first ADD
            // token found in the declarations, and none is searched for when the list is empty.
            if (fragment.EventDeclarations.Any())
            {
                var condition = fragment.EventDeclarations.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Add);
                clauseBreak.BreakOn(condition);
                _listRuleProvider.AlignTo(fragment.EventDeclarations, startToken, true);
            }

            if (fragment.TargetDeclarations.Any())
            {
                var condition = fragment.TargetDeclarations.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Add);
                clauseBreak.BreakOn(condition);
                _listRuleProvider.AlignTo(fragment.TargetDeclarations, startToken, true);
            }

            if (fragment.SessionOptions.Any())
            {
                // WITH comes before the first option rather than inside it, so it is looked for in
                // the tokens preceding the options.
                var optionsToken = fragment.SessionOptions.GetNonWhitespaceTokensBeforeFragment()
                    .FirstTokenOfType(TSqlTokenType.With);
                clauseBreak.BreakOn(optionsToken);
                _parenthesisedListRuleProvider.AlignListTo(fragment.SessionOptions, optionsToken);
            }
        }

        /// <summary>
        /// Handles the ALTER-only DROP EVENT and DROP TARGET lists. ADD lists, options and the ON
        /// break are covered by the EventSessionStatement handler.
        /// </summary>
        public void ProvideFor(AlterEventSessionStatement fragment)
        {
            // STATE = START and STATE = STOP have no lists, so only the equals rule applies and no
            // clause break is looked up.
            if (fragment.StatementType == AlterEventSessionStatementType.AlterStateIsStart ||
                fragment.StatementType == AlterEventSessionStatementType.AlterStateIsStop)
            {
                _alignments.AddRuleForEquals(fragment, _options);
                return;
            }

            var alterToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Alter);

            var statement = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(EventSessionStatement));
            var clauseBreak = _alignments.GetAlignmentSet(statement).GetBreakerWithName("Clause");

            if (fragment.DropEventDeclarations.Any())
            {
                // Each declaration is wrapped as a fragment that starts at DROP. The following
                // search for a DROP token relies on this, and the list items then include their
                // keyword.
                var fragments = new List<TSqlFragment>();
                foreach (var declaration in fragment.DropEventDeclarations)
                {
                    fragments.Add(declaration.AsFakeFragmentWithStart(TSqlTokenType.Drop));
                }

                var token = fragments.GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.Drop);
                clauseBreak.BreakOn(token);
                _listRuleProvider.AlignTo(fragments, alterToken, true);
            }

            if (fragment.DropTargetDeclarations.Any())
            {
                var fragments = new List<TSqlFragment>();
                foreach (var declaration in fragment.DropTargetDeclarations)
                {
                    fragments.Add(declaration.AsFakeFragmentWithStart(TSqlTokenType.Drop));
                }

                var token = fragments.GetNonWhitespaceTokens()
                    .FirstTokenOfType(TSqlTokenType.Drop);
                clauseBreak.BreakOn(token);
                _listRuleProvider.AlignTo(fragments, alterToken, true);
            }
        }

        public void ProvideFor(SessionOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        /// <summary>
        /// Lays out an ADD EVENT body in parentheses, with SET, ACTION and WHERE parts. Events with
        /// none of these get no rules.
        /// </summary>
        public void ProvideFor(EventDeclaration fragment)
        {
            var statement = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(EventSessionStatement));
            var clauseBreak = _alignments.GetAlignmentSet(statement).GetBreakerWithName("Clause");

            var eventToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Add);

            if (fragment.EventDeclarationSetParameters.Any() ||
                fragment.EventDeclarationActionParameters.Any() ||
                fragment.EventDeclarationPredicateParameter != null)
            {
                var parens = fragment.ContainingParentheses();
                var startParen = parens.Start;
                var range = parens.ContractRange(fragment);

                // The opening parenthesis moves to a new clause line, and its contents are aligned
                // relative to it.
                clauseBreak.BreakOn(startParen);

                _alignments.GetOrCreateAlignmentSet(range)
                    .SetRelativeAlignment(startParen, AlignmentType.LeftAlignedToEnd);

                // The parenthesised range is aligned to the ADD token of this event.
                _parenthesisRuleProvider.AlignTo(FragmentHelpers.AsFakeFragment(range, fragment.ScriptTokenStream), eventToken);

                // The first clause inside the parentheses stays on the opening line, and later
                // ones break. With SET, ACTION and WHERE, ACTION and WHERE break. With only WHERE,
                // nothing breaks.
                bool haveAligned = false;
                if (fragment.EventDeclarationSetParameters.Any())
                {
                    var parameterToken = fragment.EventDeclarationSetParameters.GetNonWhitespaceTokensBeforeFragment()
                        .FirstNonComment().IfOfType(TSqlTokenType.Set);
                    _listRuleProvider.AlignTo(fragment.EventDeclarationSetParameters, parameterToken, true);
                    haveAligned = true;
                }

                if (fragment.EventDeclarationActionParameters.Any())
                {
                    // ACTION is matched as an identifier with that text rather than by keyword
                    // type.
                    var actionToken = fragment.EventDeclarationActionParameters.GetNonWhitespaceTokensBeforeFragment()
                        .FirstIdentifierToken(new[] {"ACTION"});

                    if (haveAligned)
                    {
                        clauseBreak.BreakOn(actionToken);
                    }

                    _parenthesisedListRuleProvider.AlignListTo(fragment.EventDeclarationActionParameters, actionToken);
                    haveAligned = true;
                }

                // The predicate gets no alignment here, only a break when an earlier clause came
                // before it.
                if (fragment.EventDeclarationPredicateParameter != null)
                {
                    if (haveAligned)
                    {
                        var whereToken = fragment.EventDeclarationPredicateParameter.GetNonWhitespaceTokensBeforeFragment()
                            .FirstNonComment().IfOfType(TSqlTokenType.Where);
                        clauseBreak.BreakOn(whereToken);
                    }
                }
            }
        }

        /// <summary>
        /// A target with parameters gets a clause break before the "(" that contains them, and
        /// those parameters are aligned to the target's ADD token. A target without parameters gets
        /// no rules.
        /// </summary>
        public void ProvideFor(TargetDeclaration fragment)
        {
            var statement = _alignments.FragmentStack.FirstOfTypeOrThrow(typeof(EventSessionStatement));
            var clauseBreak = _alignments.GetAlignmentSet(statement).GetBreakerWithName("Clause");

            // ADD precedes the declaration, so it is searched for in the tokens before the
            // fragment.
            var targetToken = fragment.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.Add);
            if (fragment.TargetDeclarationParameters.Any())
            {
                var startParen = fragment.ContainingParentheses().Start;
                clauseBreak.BreakOn(startParen);
                _parenthesisRuleProvider.AlignTo(fragment.TargetDeclarationParameters, targetToken);
            }
        }

        public void ProvideFor(EventDeclarationSetParameter fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
