/*
 * Adds line breaks for CREATE ROUTE and ALTER ROUTE, and an equals rule for each route option.
 * Both statement handlers call one helper. The helper adds a clause break rule on the statement
 * and breaks at WITH and at the ADDRESS identifier. It also breaks at whichever of the optional
 * option names appear among the statement's tokens.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class CreateAlterRouteRuleProvider :
        IRuleProvider<CreateRouteStatement>,
        IRuleProvider<AlterRouteStatement>,
        IRuleProvider<RouteOption>
    {
        private readonly AlignmentSets _alignments;
        /// <summary>
        /// Names of route options that a statement may leave out; the helper drops the ones it
        /// cannot find before adding breaks.
        /// </summary>
        private readonly string[] _optionalBreakPoints;
        private readonly LayoutOptions _options;

        public CreateAlterRouteRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _optionalBreakPoints = new[] {"BROKER_INSTANCE", "SERVICE_NAME", "LIFETIME", "MIRROR_ADDRESS"};
        }

        public void ProvideFor(CreateRouteStatement fragment)
        {
            BreakOnRouteOptions(fragment);
        }

        public void ProvideFor(AlterRouteStatement fragment)
        {
            BreakOnRouteOptions(fragment);
        }

        public void ProvideFor(RouteOption fragment)
        {
            _alignments.AddRuleForEquals(fragment, _options);
        }

        private void BreakOnRouteOptions(TSqlFragment fragment)
        {
            var breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRuleForClauses();
            var nonWhitespaceTokens = fragment.GetNonWhitespaceTokens();
            breakRule.BreakOn(nonWhitespaceTokens.FirstTokenOfType(TSqlTokenType.With));
            // WITH and ADDRESS are passed straight to the break rule, while the names in
            // _optionalBreakPoints go through the null filter below.
            breakRule.BreakOn(nonWhitespaceTokens.FirstIdentifierToken("ADDRESS"));

            // Each name maps to its first matching identifier token, or null when absent. For
            // example, a route that sets only ADDRESS and SERVICE_NAME yields just the
            // SERVICE_NAME token. The query is evaluated lazily by the foreach, in array order.
            var breakPointTokens = _optionalBreakPoints.Select(breakPoint =>
                                                                   nonWhitespaceTokens.FirstIdentifierToken(
                                                                       breakPoint))
                                                       .Where(breakPointToken => breakPointToken != null);
            foreach (var breakPointToken in breakPointTokens)
            {
                breakRule.BreakOn(breakPointToken);
            }
        }
    }
}
