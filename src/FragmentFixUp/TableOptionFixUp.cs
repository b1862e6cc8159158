/*
 * Corrects the token spans of the table options in CREATE TABLE, ALTER TABLE SET and CREATE TYPE
 * AS TABLE statements. FixOptions visits the options in order. It passes the last non-comment
 * token of the previous option so that each keyword search begins after it, which keeps two
 * options from matching the same keyword. FixOption chooses its handling by option kind and,
 * inside the lock escalation branch, by the option's runtime type. Keyword searches run over the
 * parent statement's tokens, not over the option's own tokens.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Format.Engine.FragmentFixUp
{
    class TableOptionFixUp : IFragmentFixUp<CreateTableStatement>, IFragmentFixUp<AlterTableSetStatement>, IFragmentFixUp<CreateTypeTableStatement>
    {
        public void FixUp(CreateTableStatement fragment)
        {
            FixOptions(fragment, fragment.Options);
        }

        public void FixUp(AlterTableSetStatement fragment)
        {
            FixOptions(fragment, fragment.Options);
        }

        public void FixUp(CreateTypeTableStatement fragment)
        {
            FixOptions(fragment, fragment.Options);
        }

        private void FixOptions(TSqlFragment parentFragment, IList<TableOption> options)
        {
            // This is null for the first option, so the first search covers all of the parent's
            // tokens.
            TSqlParserToken lastToken = null;
            foreach (TableOption option in options)
            {
                FixOption(option, parentFragment, lastToken);
                // This is taken after the option is fixed, so the next search starts past the
                // corrected span.
                lastToken = option.GetNonWhitespaceTokensReversed().FirstNonComment();
            }
        }

        private void FixOption(TableOption tableOption, TSqlFragment fragment, TSqlParserToken lastToken)
        {
            switch (tableOption.OptionKind)
            {
                case TableOptionKind.LockEscalation:
                    // Within this case, the handling is chosen by runtime type tests rather than
                    // by the kind value.
                    if (tableOption is SystemVersioningTableOption systemVersioningTableOption)
                    {
                        TSqlParserToken systemVersioningToken = GetTokenProvider(fragment, lastToken)
                            .FirstIdentifierToken("SYSTEM_VERSIONING");
                        FragmentHelpers.PopulateTokenInformationForOption(tableOption, fragment, systemVersioningToken);

                        // The end is moved to a right parenthesis only when HISTORY_TABLE or a
                        // consistency check setting is present.
                        if (systemVersioningTableOption.HistoryTable != null ||
                            systemVersioningTableOption.ConsistencyCheckEnabled != OptionState.NotSet)
                        {
                            // temporal hack as script dom takes out the RightParenthesis from the fragment
                            FragmentHelpers.ShiftFragmentEndToToken(tableOption, TSqlTokenType.RightParenthesis);
                        }
                    }
                    if (tableOption is LockEscalationTableOption lockEscalationTableOption)
                    {
                        FragmentHelpers.FixUpOptionFragmentStart(lockEscalationTableOption);
                    }
                    TableIndexOption tableIndexOption = tableOption as TableIndexOption;
                    // For a clustered index value, the span runs from the CLUSTERED token to the
                    // first INDEX token that follows it.
                    if (tableIndexOption?.Value is TableClusteredIndexType)
                    {
                        TSqlParserToken indexTypeToken = GetTokenProvider(fragment, lastToken)
                            .FirstTokenOfType(TSqlTokenType.Clustered);
                        TSqlParserToken indexToken = fragment
                            .GetNonWhitespaceTokensAfterToken(indexTypeToken, false)
                            .FirstTokenOfType(TSqlTokenType.Index);
                        FragmentHelpers.PopulateTokenInformationFromTokenRange(tableOption, new TokenRange(indexTypeToken, indexToken));
                    }
                    else if (tableIndexOption?.Value is TableNonClusteredIndexType)
                    {
                        // For a nonclustered index value, the option takes over the span of its
                        // value fragment.
                        FragmentHelpers.PopulateTokenInformationFromFragment(tableOption, tableIndexOption.Value);
                    }
                    break;
                case TableOptionKind.Durability:
                    // The search starts after the previous option, so a DURABILITY keyword that
                    // belongs to an earlier option is not matched.
                    TSqlParserToken durabilityToken = GetTokenProvider(fragment, lastToken)
                        .FirstIdentifierToken("DURABILITY");
                    FragmentHelpers.PopulateTokenInformationForOption(tableOption, fragment, durabilityToken);
                    break;
                default:
                    FragmentHelpers.FixUpOptionFragmentStart(tableOption);
                    break;
            }
        }

        /// <summary>
        /// Returns the tokens that follow lastToken, or all of the fragment's non-whitespace tokens
        /// when there is no previous option.
        /// </summary>
        private static IEnumerable<TSqlParserToken> GetTokenProvider(TSqlFragment fragment, TSqlParserToken lastToken)
        {
            return lastToken != null ? fragment.GetNonWhitespaceTokensAfterToken(lastToken, true) : fragment.GetNonWhitespaceTokens();
        }
    }
}
