/*
 * Holds the computed layout of one token: line breaks and spaces around it, its target and actual
 * columns, any relative alignment to another token, and a token range that collapses onto it.
 */
using Format.Engine.Formatting.RuleCollection.Rules;
using JetBrains.Annotations;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Format.Engine.Formatting.Alignment
{
	internal class CalculatedAlignment
	{
		public CalculatedAlignment(TSqlParserToken token)
		{
			Token = token;
		}

		[PublicAPI]
		public int LinesBefore { [UsedImplicitly] get; set; }

		[PublicAPI]
		public bool SpaceAfter { [UsedImplicitly] get; set; }

		[PublicAPI]
		public bool SpaceBefore { [UsedImplicitly] get; set; }

		[PublicAPI]
		public int Column { [UsedImplicitly] get; set; }

		[PublicAPI]
		[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
		public bool TabStop { get; set; }

		[PublicAPI]
		public TokenRange CollapseRange { [UsedImplicitly] get; set; }

		/// <summary>
		/// A record collapses other tokens exactly when a CollapseRange has been set.
		/// </summary>
		public bool ShouldCollapse => CollapseRange != null;

		[PublicAPI]
		public int ActualColumn { [UsedImplicitly] get; [UsedImplicitly] set; }

		[PublicAPI]
		public TSqlParserToken RelativelyAlignedToToken { [UsedImplicitly] get; set; }

		[PublicAPI]
		public int RelativeAlignmentOffset { [UsedImplicitly] get; [UsedImplicitly] set; }

		[PublicAPI]
		[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
		[CanBeNull]
		public TSqlParserToken RelativelyAlignedToTokenForWrapping { get; set; }

		[PublicAPI]
		[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
		public OffsetIfBrokenRule OffsetIfBroken { get; set; }

		public TSqlParserToken Token { get; }

		public override string ToString()
		{
			// Debug text. Columns are zero-padded to three digits, so Column 7 prints as 007, and
			// the booleans print as 1 or 0.
			return $"Lines: {LinesBefore}, Spaces: {(SpaceBefore ? 1 : 0)} => {(SpaceAfter ? 1 : 0)}, TabStop: {(TabStop ? 1 : 0)}, Column: {Column:000}, ActualColumn: {ActualColumn:000}, Text: {Token.Text}";
		}

		/// <summary>
		/// True only when a collapse range is set and it contains the given token's offset. With no
		/// range the short-circuit returns false without calling Contains.
		/// </summary>
		[Pure]
		public bool CollapsesToken(TSqlParserToken token)
		{
			return ShouldCollapse && CollapseRange.Contains(token.Offset);
		}
	}
}
