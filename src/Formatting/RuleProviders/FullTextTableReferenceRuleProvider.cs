/*
 * Gives a full-text table function call (CONTAINSTABLE or FREETEXTTABLE) one set of argument-list
 * layout rules. The table name, columns, search condition, optional LANGUAGE and optional TOP N
 * are gathered into one list and aligned to the call's first token.
 */
using System.Collections.Generic;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class FullTextTableReferenceRuleProvider : IRuleProvider<FullTextTableReference>
    {
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;

        public FullTextTableReferenceRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            // Arguments are chopped onto separate lines when the call is too long. The list's
            // second break type comes from the same option that governs ordinary function
            // arguments.
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(alignments, options,
                new ListRuleProvider(alignments, options, BreakType.ChopIfLong, options.FunctionArgumentsBreakType));
        }

        public void ProvideFor(FullTextTableReference fragment)
        {
            // This is the anchor for the whole list: the first token of the reference that is not
            // a comment, which is the function keyword.
            var nonCommentToken = fragment.GetNonWhitespaceTokens().FirstNonComment();

            // Argument order follows the source order: table, columns, then search condition,
            // LANGUAGE and TOP N, so breaks fall between the right tokens.
            var parameters = new List<TSqlFragment> { fragment.TableName };

            parameters.AddRange(fragment.Columns);
            parameters.Add(fragment.SearchCondition);

            if (fragment.Language != null)
            {
                // The language value is wrapped in a fragment that starts at the LANGUAGE keyword.
                // A break can then land before the keyword rather than between the keyword and its
                // value.
                var fakeLanguageFragment = fragment.Language.AsFakeFragmentWithStart("LANGUAGE");
                parameters.Add(fakeLanguageFragment);
            }

            if (fragment.TopN != null)
            {
                parameters.Add(fragment.TopN);
            }

            _parenthesisedListRuleProvider.AlignListTo(parameters, nonCommentToken);
        }
    }
}
