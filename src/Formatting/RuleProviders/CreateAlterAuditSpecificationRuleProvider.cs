/*
 * Sets up layout rules for CREATE and ALTER audit specification statements and for their ADD or
 * DROP parts. The statement handler breaks before FOR when an audit name is given and before the
 * first part's ADD or DROP. It aligns the parts list to FOR, or to CREATE or ALTER when FOR was
 * not found. A STATE setting is laid out through a fake fragment spanning STATE to ON or OFF,
 * which gets an equals rule and parenthesis alignment. Each part handler aligns that part's
 * details in parentheses to the part's own ADD or DROP keyword.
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
using TSqlTokenHelpers = Format.Engine.Formatting.Helpers.TSqlTokenHelpers;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterAuditSpecificationRuleProvider : IRuleProvider<AuditSpecificationStatement>,
        IRuleProvider<AuditSpecificationPart>
    {
        private readonly AlignmentSets _alignments;
        private readonly ClauseAlignmentRuleProvider _clauseAlignmentRuleProvider;
        private readonly ListRuleProvider _listRuleProvider;
        private readonly LayoutOptions _options;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public CreateAlterAuditSpecificationRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisRuleProvider = new ParenthesisRuleProvider(_alignments, _options);
            _clauseAlignmentRuleProvider = ClauseAlignmentRuleProvider.ForDdlStatement(_alignments, _options);
            _listRuleProvider = new ListRuleProvider(_alignments, _options);
        }

        public void ProvideFor(AuditSpecificationStatement fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDdl(_options);
            var lineBreakRule = alignmentSet.AddBreakRuleForClauses();
            var createOrAlter =
                fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Create, TSqlTokenType.Alter);

            _clauseAlignmentRuleProvider.AlignAfterFirstToken(fragment);

            TSqlParserToken before = null;

            if (fragment.AuditName != null)
            {
                // FOR is taken from the tokens preceding the audit name, so it is the FOR that
                // introduces that name.
                var parser = fragment.AuditName.GetNonWhitespaceTokensBeforeFragment();
                before = parser.FirstTokenOfType(TSqlTokenType.For);
                lineBreakRule.BreakOn(before);
            }

            if (fragment.Parts.Any())
            {
                // Only the first non-comment token of the parts is used, and it counts only if it
                // is ADD or DROP. One break is added for the whole parts list, not one per part.
                var addOrDrop =
                    fragment.Parts.GetNonWhitespaceTokens()
                        .FirstNonComment()
                        .IfOfType(TSqlTokenType.Add, TSqlTokenType.Drop);
                lineBreakRule.BreakOn(addOrDrop);
                _listRuleProvider.AlignTo(fragment.Parts, before ?? createOrAlter);
            }

            if (fragment.AuditState != OptionState.NotSet)
            {
                // The search runs from the end, so it finds the last WITH and the last STATE
                // identifier, which belong to the trailing state clause.
                var withState = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.With);
                lineBreakRule.BreakOn(withState);
                var stateToken = fragment.GetNonWhitespaceTokensReversed().FirstIdentifierToken("STATE");
                // This takes index 1 of the tokens after STATE and keeps it only if it is ON or
                // OFF. The fake fragment then runs from STATE to that token.
                var onOff = fragment.GetNonWhitespaceTokensAfterToken(stateToken).ElementAtOrDefault(1)
                    .IfOfType(TSqlTokenType.On, TSqlTokenType.Off);
                var fakeFragment = new FakeFragment(fragment.ScriptTokenStream, stateToken, onOff);
                _alignments.AddRuleForEquals(fakeFragment, _options);
                _parenthesisRuleProvider.AlignTo(fakeFragment, createOrAlter);
            }
        }

        public void ProvideFor(AuditSpecificationPart fragment)
        {
            // The part's details are aligned in parentheses to its leading ADD or DROP, found
            // after skipping comments.
            var addOrDrop = fragment.GetNonWhitespaceTokens().FirstNonComment().IfOfType(TSqlTokenType.Add, TSqlTokenType.Drop);
            _parenthesisRuleProvider.AlignTo(fragment.Details, addOrDrop);
        }
    }
}
