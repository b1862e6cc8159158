/*
 * Sets spacing and breaks for table sources: aliases, column-aliased references, named tables with
 * temporal clauses or hints, and data-modification statements used as table sources. Each
 * ProvideFor handles one fragment type on its own, writing into the shared AlignmentSets. The
 * NamedTableReference handler reads the fragment stack and needs an enclosing QueryExpression or
 * DataModificationSpecification whose alignment set already has a breaker named "Clause".
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class TableReferenceRuleProvider : IRuleProvider<TableReferenceWithAlias>,
                                                IRuleProvider<TableReferenceWithAliasAndColumns>,
                                                IRuleProvider<NamedTableReference>,
                                                IRuleProvider<DataModificationTableReference>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public TableReferenceRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void ProvideFor(TableReferenceWithAlias fragment)
        {
            // References without an alias get no rules at all.
            if (fragment.Alias == null)
            {
                return;
            }

            // AS is recognised only when it is the nearest non-comment token before the alias;
            // otherwise only the alias's identifier is adjusted.
            var possibleAs =
                fragment.Alias.GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType(TSqlTokenType.As);
            if (possibleAs != null)
            {
                _alignments.GetOrCreateAlignmentSet(possibleAs).SetWhitespace(0, true);
            }

            var firstToken = fragment.Alias.GetNonWhitespaceTokens().FirstIdentifierToken();
            _alignments.GetOrCreateAlignmentSet(firstToken).SetWhitespace(0, true);
        }

        public void ProvideFor(TableReferenceWithAliasAndColumns fragment)
        {
            // The whitespace rule is skipped when a semicolon directly follows the reference,
            // comments ignored.
            var token = fragment.GetNonWhitespaceTokensAfterFragment().FirstNonComment()
                .IfOfType(TSqlTokenType.Semicolon);
            if (token == null)
            {
                _alignments.GetOrCreateAlignmentSet(fragment).SetWhitespace(0, false, true);
            }
        }

        public void ProvideFor(NamedTableReference fragment)
        {
            if (fragment.TemporalClause != null)
            {
                var forSystemTime =
                    fragment.TemporalClause.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.For);

                // FirstOfTypeOrThrow throws when neither enclosing type is on the stack, so a
                // temporal clause outside a query or DML statement fails here.
                var tableReference = _alignments.FragmentStack.FirstOfTypeOrThrow(
                    typeof(QueryExpression),
                    typeof(DataModificationSpecification));

                // GetAlignmentSet is used rather than GetOrCreate, so the enclosing fragment's set
                // and its "Clause" breaker must already exist.
                _alignments.GetAlignmentSet(tableReference).GetBreakerWithName("Clause").BreakOn(forSystemTime);
            }

            //point everything in the token to the "WITH"
            if (fragment.TableHints.Any())
            {
                // The nearest non-comment token before the hints is taken as WITH without checking
                // its type.
                var withToken =
                    fragment.TableHints.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();

                // Parenthesis rules are added only when the hints are wrapped in parentheses, with
                // the closing one placed on a new line.
                if (fragment.TableHints.SurroundingParentheses() != null)
                {
                    var parenthesisRuleProvider = new ParenthesisRuleProvider(
                        _alignments,
                        _options,
                        placeClosingParenthesisOnNewLine: true);

                    parenthesisRuleProvider.AlignTo(fragment.TableHints, withToken);
                }

                foreach (var hint in fragment.TableHints)
                {
                    // Each hint gets its own equals rule, so hints like "INDEX = ix" are spaced
                    // one by one.
                    _alignments.AddRuleForEquals(hint, _options);
                }
            }
        }


        public void ProvideFor(DataModificationTableReference fragment)
        {
            // The anchor is the nearest non-comment token before the DML source; new providers are
            // built per call, keeping the closing parenthesis on the same line.
            var declare = fragment.GetNonWhitespaceTokensBeforeFragment().FirstNonComment();
            var parenProvider = new ParenthesisRuleProvider(_alignments, _options, placeClosingParenthesisOnNewLine: false);
            var rp = new ParenthesisedExpressionRuleProvider(_alignments, _options, parenProvider);
            rp.AlignTo(fragment.DataModificationSpecification, declare);
        }
    }
}
