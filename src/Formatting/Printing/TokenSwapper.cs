/*
 * Replaces a token with a partner that the alignment provider reports and remembers the pair, so
 * that the partner maps back to the original when it is met later.
 */
using System.Collections.Generic;
using Format.Engine.Formatting.Alignment;

using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Printing
{
    internal class TokenSwapper
    {
        private readonly IAlignmentProvider _alignmentProvider;
        private readonly Dictionary<TSqlParserToken, TSqlParserToken> _swappedTokens = new Dictionary<TSqlParserToken, TSqlParserToken>();

        public TokenSwapper(IAlignmentProvider alignmentProvider)
        {
            _alignmentProvider = alignmentProvider;
        }

        public TSqlParserToken GetSwappedToken(TSqlParserToken actualToken)
        {
            TSqlParserToken disabledToken;

            // A token returned earlier as a partner is a key here, so meeting it again yields the
            // token it was paired with.
            if (_swappedTokens.TryGetValue(actualToken, out disabledToken))
            {
                return disabledToken;
            }

            if (_alignmentProvider.HasTokenBeenSwapped(actualToken, out disabledToken))
            {
                // Properties are exchanged on the original before the pair is recorded, and the
                // map is keyed by the partner, not by the original.
                actualToken.SwapTokenProperties(disabledToken);
                _swappedTokens.Add(disabledToken, actualToken);
                return disabledToken;
            }

            return actualToken;
        }
    }
}
