/*
 * Sets the token ranges of event session statements. Event and target declarations start at their
 * ADD or DROP token, and session options get ranges built from their keywords. Options are handled
 * in order, and each search begins after the last non-comment token of the option before it, so a
 * keyword is not taken from an earlier option's text. A MAX_DISPATCH_LATENCY option spans to
 * SECONDS unless it is infinite. EVENT_RETENTION_MODE and MEMORY_PARTITION_MODE ranges start at
 * their keyword, and other kinds use FixUpOptionFragmentStart.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class EventSessionFixUp :
        IFragmentFixUp<EventSessionStatement>,
        IFragmentFixUp<EventDeclaration>,
        IFragmentFixUp<TargetDeclaration>
    {
        public void FixUp(EventSessionStatement fragment)
        {
            if (fragment.SessionOptions.Any())
            {
                // This is null for the first option, so its keyword is searched for across the
                // whole statement.
                TSqlParserToken lastToken = null;
                foreach (var sessionOption in fragment.SessionOptions)
                {
                    FixOption(sessionOption, fragment, lastToken);
                    // It is read after FixOption, so it reflects the range just set for this
                    // option, and the next option's search starts after it.
                    lastToken = FragmentHelpers.GetNonWhitespaceTokensReversed(sessionOption).FirstNonComment();
                }
            }
        }

        public void FixUp(EventDeclaration fragment)
        {
            FragmentHelpers.ShiftFragmentStartToToken(fragment, TSqlTokenType.Add, TSqlTokenType.Drop);
        }

        public void FixUp(TargetDeclaration fragment)
        {
            FragmentHelpers.ShiftFragmentStartToToken(fragment, TSqlTokenType.Add, TSqlTokenType.Drop);
        }

        private static void FixOption(SessionOption sessionOption, EventSessionStatement fragment, TSqlParserToken lastToken)
        {
            switch (sessionOption.OptionKind)
            {
                case SessionOptionKind.MaxDispatchLatency:
                {
                    var maxDispatchLatencyToken = GetTokenProvider(fragment, lastToken).FirstIdentifierToken("MAX_DISPATCH_LATENCY");
                    // An infinite latency gets its range from the keyword helper. A finite one
                    // runs from MAX_DISPATCH_LATENCY to the first SECONDS identifier after it, so
                    // "MAX_DISPATCH_LATENCY = 30 SECONDS" covers the keyword, the =, the 30 and
                    // SECONDS.
                    if (((MaxDispatchLatencySessionOption)sessionOption).IsInfinite)
                    {
                        FragmentHelpers.PopulateTokenInformationForOption(sessionOption, fragment, maxDispatchLatencyToken);
                    }
                    else
                    {
                        var secondsToken = FragmentHelpers.GetNonWhitespaceTokensAfterToken(fragment, maxDispatchLatencyToken, false)
                            .FirstIdentifierToken("SECONDS");
                        FragmentHelpers.PopulateTokenInformationFromTokenRange(sessionOption, new TokenRange(maxDispatchLatencyToken, secondsToken));
                    }
                    break;
                }
                case SessionOptionKind.EventRetention:
                {
                    var eventRetentionModeToken = GetTokenProvider(fragment, lastToken).FirstIdentifierToken("EVENT_RETENTION_MODE");
                    FragmentHelpers.PopulateTokenInformationForOption(sessionOption, fragment, eventRetentionModeToken);
                    break;
                }
                case SessionOptionKind.MemoryPartition:
                {
                    var memoryPartitionModeToken = GetTokenProvider(fragment, lastToken).FirstIdentifierToken("MEMORY_PARTITION_MODE");
                    FragmentHelpers.PopulateTokenInformationForOption(sessionOption, fragment, memoryPartitionModeToken);
                    break;
                }
                // Any other kind goes to the generic start fix-up and does not use lastToken.
                default:
                    FragmentHelpers.FixUpOptionFragmentStart(sessionOption);
                    break;
            }
        }

        // As these options can be disordered, we can't rely on using a token cursor on the main statement, but instead need to manually find them.
        private static IEnumerable<TSqlParserToken> GetTokenProvider(TSqlFragment fragment, TSqlParserToken lastToken)
        {
            // Returns all of the statement's non-whitespace tokens for the first option, or only
            // those after lastToken for later ones.
            return lastToken == null
                ? FragmentHelpers.GetNonWhitespaceTokens(fragment)
                : FragmentHelpers.GetNonWhitespaceTokensAfterToken(fragment, lastToken, true);
        }
    }
}
