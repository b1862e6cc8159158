/*
 * Indents a statement by a tab when IndentDdlClauses is on. Block statements are skipped, a
 * single-statement list is unwrapped, and statements directly after GO are left unindented.
 */
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders.Common.AlignmentOption
{
    internal class StatementAlignmentRuleProvider
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;

        public StatementAlignmentRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
        }

        public void Align(TSqlFragment fragment)
        {
            if (fragment.IsBlockStatement())
            {
                return;
            }
            // Recurses on the sole statement so that the list and its statement are handled the
            // same way.
            if (fragment is StatementList statementList && statementList.Statements.Count == 1)
            {
                Align(statementList.Statements[0]);
                return;
            }

            // The check looks at the nearest non-comment token before the fragment. A statement
            // right after a GO separator keeps no indentation.
            if (_options.IndentDdlClauses && !fragment.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IsOfType(TSqlTokenType.Go))
            {
                _alignments.GetOrCreateAlignmentSet(fragment).IndentByTab(_options);
            }
        }
    }
}
