/*
 * Builds layout rules for DELETE on the statement's alignment set. It applies the DML collapse
 * setting, adds clause breaks, and adds an "Items" break rule with a vertical group that holds the
 * alias written directly after DELETE. FROM gets its own whitespace rule. A break of the
 * configured first-item type is placed at the target, and row-filter line breaks are added last.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class DeleteRuleProvider : IRuleProvider<DeleteSpecification>
    {
        readonly AlignmentSets _alignments;
        readonly LayoutOptions _options;

        public DeleteRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }    

        public void ProvideFor(DeleteSpecification fragment)
        {
            var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
            alignmentSet.SetCollapseForDml(_options);
            alignmentSet.AddBreakRuleForClauses();

            HandleTableItems(fragment);

            // The break before the target is only added when the specification has a Target.
            if (fragment.Target != null)
            {
                _alignments.GetOrCreateAlignmentSet(fragment)
                           .AddBreakRule(_options.FromClauseFirstItemBreakType)
                           .BreakOn(fragment.Target);
            }

            // A fresh row-filter provider is built on each call over the same alignments and
            // options, so its line breaks go into the shared store.
            var rowFilterRuleProvider = new RowFilterRuleProvider(_alignments, _options);
            rowFilterRuleProvider.AddLineBreaksForRowFilter(fragment);
        }

        void HandleTableItems(DeleteSpecification fragment)
        {
            var deleteAlignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);

            // The break rule and the vertical group share the name "Items", which ties the alias
            // alignment to this break rule.
            deleteAlignmentSet.AddBreakRule(_options.FirstListItemBreakType, "Items");

            var columnAlignmentGroup = deleteAlignmentSet.AddVerticallyLinkedTokens("Items", true, false);

            TSqlParserToken aliasToken;
            if (TryGetTableAlias(fragment, out aliasToken))
            {
                columnAlignmentGroup.AddAlignmentPoint(aliasToken);
            }

            var fromToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.From);
            // FROM is optional in T-SQL DELETE, as in DELETE dbo.t WHERE ..., so the whitespace
            // rule is only set when FROM is present.
            if (fromToken != null)
            {
                _alignments.GetOrCreateAlignmentSet(fromToken).SetWhitespace(0, false, false, true);
            }
        }
        
        /// <summary>
        /// Reports the first non-comment token after DELETE as an alias only when it is an
        /// identifier. In DELETE t FROM dbo.t t, the first t qualifies. In DELETE FROM dbo.t, the
        /// next token is the FROM keyword, so the method returns false with a null alias.
        /// </summary>
        static bool TryGetTableAlias(TSqlFragment fragment, out TSqlParserToken aliasToken)
        {
            var nextTokenAfterDelete = fragment.GetNonWhitespaceTokensAfterToken(TSqlTokenType.Delete).FirstNonComment();

            if (nextTokenAfterDelete.IsOfType(TSqlTokenType.Identifier))
            {
                aliasToken = nextTokenAfterDelete;
                return true;
            }

            aliasToken = null;
            return false;
        }
    }
}
