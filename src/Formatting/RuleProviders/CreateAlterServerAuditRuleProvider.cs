/*
 * Builds layout rules for CREATE and ALTER SERVER AUDIT statements and for the audit and target
 * options inside them. Each statement method gets the statement's alignment set and adds one
 * clause break rule. It passes that rule to ProvideSharedRules, which breaks before the TO and
 * WITH clauses and aligns their parenthesised option lists. The method then adds breaks for the
 * clauses only its own statement has. Individual options get equals-sign alignment through their
 * own methods.
 */
#region using

using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

#endregion

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterServerAuditRuleProvider
        : IRuleProvider<CreateServerAuditStatement>,
            IRuleProvider<AlterServerAuditStatement>,
            IRuleProvider<AuditOption>,
            IRuleProvider<AuditTargetOption>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public CreateAlterServerAuditRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;

            // Both helpers are built once from the same alignments and options, so the rules they
            // add go into the same collection as the rules this class adds directly.
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(CreateServerAuditStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            // Only the CREATE path applies the DDL collapse setting; the ALTER method below does
            // not make this call.
            alignmentSet.SetCollapseForDdl(_options);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            // handles shared rules (options, target, etc)
            ProvideSharedRules(fragment, clauseBreaker);

            // breaks before WHERE
            if (fragment.PredicateExpression != null)
            {
                // The break is placed on the first WHERE token anywhere in the statement. It is
                // added only when a predicate exists, since otherwise there is no WHERE clause to
                // break before.
                clauseBreaker.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Where));
            }
        }

        public void ProvideFor(AlterServerAuditStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            var clauseBreaker = alignmentSet.AddBreakRuleForClauses();

            // handles shared rules (options, target, etc)
            ProvideSharedRules(fragment, clauseBreaker);

            // breaks before REMOVE WHERE/WHERE/MODIFY NAME
            // The standard alignments mean we don't break before WHERE by default, so do it manually
            if (fragment.RemoveWhere)
            {
                // REMOVE WHERE takes precedence. Because of the else-if, a statement with REMOVE
                // WHERE gets a single break before REMOVE and none on its WHERE token.
                clauseBreaker.BreakOn(fragment.GetNonWhitespaceTokens().FirstIdentifierToken("REMOVE"));
            }
            else if (fragment.PredicateExpression != null)
            {
                clauseBreaker.BreakOn(fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Where));
            }

            if (fragment.NewName != null)
            {
                // The break goes before MODIFY, so the MODIFY NAME clause starts its own clause
                // line.
                clauseBreaker.BreakOn(fragment.GetNonWhitespaceTokens().FirstIdentifierToken("MODIFY"));

                // NewName is wrapped in a fragment that starts at the NAME token, so the equals
                // rule covers the whole NAME = newname span rather than just the new name.
                var toProvideRuleFor = fragment.NewName.AsFakeFragmentWithStart("NAME");

                _alignments.AddRuleForEquals(toProvideRuleFor, _options);
            }
        }

        private void ProvideSharedRules(ServerAuditStatement fragment, BreakRule clauseBreaker)
        {
            // This is captured before any rules are added. The WITH option list is aligned to this
            // statement-opening token rather than to WITH.
            var firstToken = fragment.GetNonWhitespaceTokens().FirstNonComment();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // The TO break and the target list alignment are added only when the target carries
            // options; a target with an empty option list adds nothing here.
            if (fragment.AuditTarget != null && fragment.AuditTarget.TargetOptions.Any())
            {
                // This holds the TO keyword, not a parenthesis. The target option list is aligned
                // to it, unlike the WITH list below.
                var startParen = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.To);

                clauseBreaker.BreakOn(startParen);
                _parenthesisedListRuleProvider.AlignListTo(fragment.AuditTarget.TargetOptions, startParen);
            }

            if (fragment.Options.Any())
            {
                // The break goes on WITH, but the option list aligns to the statement's first
                // token captured above.
                var startParen = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                clauseBreaker.BreakOn(startParen);
                _parenthesisedListRuleProvider.AlignListTo(fragment.Options, firstToken);
            }
        }

        public void ProvideFor(AuditOption fragment)
        {
            // Each audit option gets equals-sign alignment, e.g. QUEUE_DELAY = 1000.
            _alignments.AddRuleForEquals(fragment, _options);
        }

        public void ProvideFor(AuditTargetOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }
    }
}
