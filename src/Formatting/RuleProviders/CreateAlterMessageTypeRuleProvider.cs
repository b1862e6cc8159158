/*
 * Adds layout rules for message type statements. The base-type overload creates the statement's
 * alignment set with a collapse setting and a clause breaker. When a validation method is given,
 * it also breaks before VALIDATION and aligns that clause's equals sign. The
 * CreateMessageTypeStatement overload calls GetAlignmentSet rather than GetOrCreateAlignmentSet,
 * so it expects the set made by the base overload to exist already. It then looks up the breaker
 * named "Clause" in that set to add a break before AUTHORIZATION.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterMessageTypeRuleProvider : IRuleProvider<MessageTypeStatementBase>,
        IRuleProvider<CreateMessageTypeStatement>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly LayoutOptions _options;

        public CreateAlterMessageTypeRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
        }

        public void ProvideFor(MessageTypeStatementBase fragment)
        {
            var clauses = _alignments.GetOrCreateAlignmentSet(fragment);
            clauses.SetCollapseForDdl(_options);

            var clauseBreaker = clauses.AddBreakRuleForClauses();
            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            // NotSpecified means no validation clause was parsed, so there is no VALIDATION token
            // or equals sign to locate.
            if (fragment.ValidationMethod != MessageValidationMethod.NotSpecified)
            {
                // The first equals sign after the name is taken as the one belonging to
                // VALIDATION, and the scan then walks back from it to find the keyword. In CREATE
                // MESSAGE TYPE m VALIDATION = NONE, the = after m anchors the search and
                // VALIDATION is the break point.
                var firstValidationMethodToken = fragment.Name.GetNonWhitespaceTokensAfterFragment()
                    .FirstTokenOfType(TSqlTokenType.EqualsSign);

                var validationToken = fragment.GetNonWhitespaceTokensBeforeToken(firstValidationMethodToken, false)
                    .FirstIdentifierToken("VALIDATION");

                clauseBreaker.BreakOn(validationToken);
                _alignments.AddRuleForEquals(firstValidationMethodToken, _options);
            }
        }

        public void ProvideFor(CreateMessageTypeStatement fragment)
        {
            if (fragment.Owner != null)
            {
                var breaker = _alignments.GetAlignmentSet(fragment)
                    .GetBreakerWithName("Clause");

                // Only the first non-comment token directly before the owner is considered, and it
                // is used only if it is AUTHORIZATION.
                var firstOwnerToken = fragment.Owner.GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.Authorization);

                breaker.BreakOn(firstOwnerToken);
            }
        }
    }
}
