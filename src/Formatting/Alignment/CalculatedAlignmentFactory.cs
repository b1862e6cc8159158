/*
 * Computes the layout of each token in a T-SQL token stream. CreateForToken combines source line
 * spacing with the whitespace, offset, collapse and break rules of every alignment set covering
 * the token, then applies offset-if-broken handling and relative alignment to build a
 * CalculatedAlignment, and finally asks TokenColumnCalculator for the column.
 * CalculatedAlignmentFactory and RelativeAligner share one dictionary of alignments already
 * computed. They read it to place a token against an earlier anchor and to move earlier tokens
 * when a range is broken, so tokens have to be passed in source order. Rules are changed in place:
 * collapse and break rules record Performed, and chops add whitespace rules to break points.
 * SimpleWrapExpander separately turns each simple-wrap break rule into one break rule per break
 * point, each on its own range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment.PostProcessing;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Helpers.Comparers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.Printing;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Alignment
{
	internal class CalculatedAlignmentFactory
	{
		private readonly AlignmentSets _alignmentSets;
		/// <summary>
		/// Shared with RelativeAligner and the offset-if-broken calculator; it holds the alignment
		/// of each token already placed, keyed by token, and this class only reads it.
		/// </summary>
		private readonly Dictionary<TSqlParserToken, CalculatedAlignment> _calculatedAlignmentsMap;
		private readonly OffsetIfBrokenTokenColumnCalculator _offsetIfBrokenTokenColumnCalculator;
		private readonly LayoutOptions _options;
		private readonly RelativeAligner _relativeAligner;
		private readonly TokenColumnCalculator _tokenColumnCalculator;
		private readonly IList<TSqlParserToken> _tokens;
		private readonly TokenWhitespaceSeparationRules _tokenWhitespaceSeparationRules;

		public CalculatedAlignmentFactory(LayoutOptions options, RelativeAligner relativeAligner,
			TokenWhitespaceSeparationRules tokenWhitespaceSeparationRules, AlignmentSets alignmentSets,
			TokenColumnCalculator tokenColumnCalculator, IList<TSqlParserToken> tokens,
			Dictionary<TSqlParserToken, CalculatedAlignment> calculatedAlignmentsMap)
		{
			_options = options;
			_relativeAligner = relativeAligner;
			_tokenWhitespaceSeparationRules = tokenWhitespaceSeparationRules;
			_alignmentSets = alignmentSets;
			_tokenColumnCalculator = tokenColumnCalculator;
			_tokens = tokens;
			_calculatedAlignmentsMap = calculatedAlignmentsMap;
			_offsetIfBrokenTokenColumnCalculator =
				new OffsetIfBrokenTokenColumnCalculator(_calculatedAlignmentsMap, _options);
		}

		/// <summary>
		/// previousAlignment must be the alignment built for previousToken, because the collapse
		/// check reads it and the comma fix-up changes it. LinesBefore only ever grows here: every
		/// step raises it with Math.Max or sets it to at least 1, so no later step removes a break
		/// an earlier step asked for.
		/// </summary>
		public CalculatedAlignment CreateForToken(TSqlParserToken token, TSqlParserToken previousToken,
			CalculatedAlignment previousAlignment)
		{
			var alignmentSetsOnToken = _alignmentSets.ValuesForToken(token);
			var calculatedAlignment = new CalculatedAlignment(token);
			var shouldIgnoreSpaceBeforeToken = false;
			calculatedAlignment.LinesBefore = Math.Max(calculatedAlignment.LinesBefore,
				GetNumberOfNewLinesToInsert(previousToken, token));
			if (_tokenWhitespaceSeparationRules.ShouldHaveNewLineBetween(previousToken, token))
			{
				calculatedAlignment.LinesBefore = Math.Max(calculatedAlignment.LinesBefore, 1);
			}
			foreach (var scope in alignmentSetsOnToken)
			{
				AggregateWhitespaceAndOffsetAlignments(calculatedAlignment, scope);
				// The token becomes a tab stop if any tab-stop vertical alignment of any covering
				// scope contains it; the search is skipped once TabStop is set or when AlignToTab
				// is off.
				if (!calculatedAlignment.TabStop && _options.AlignToTab)
				{
					calculatedAlignment.TabStop |=
						scope.Alignments.Verticals.Any(vertical => vertical.AsTabStop && vertical.Contains(token));
				}
				var layoutRule = scope.Alignments.CollapseIfShort;
				if (layoutRule != null)
				{
					UpdateShouldCollapseRule(layoutRule, _tokenWhitespaceSeparationRules, scope.TokenRange, _tokens);

					if (layoutRule.ShouldCollapse)
					{
						calculatedAlignment.CollapseRange = scope.TokenRange;
						// Space before the token is ignored only where a collapsed range starts
						// after uncollapsed text, and never for parenthesis-contents collapses,
						// whose measured range leaves out the parentheses themselves.
						shouldIgnoreSpaceBeforeToken =
							(scope.TokenRange.Start == token) &&
							!previousAlignment.ShouldCollapse &&
							!layoutRule.IsCollapseParenthesisContents;
					}
				}
			}
			// The token after the start-of-script marker skips break rules entirely.
			if (previousToken.TokenType != AlignmentProvider.StartOfScriptTokenType &&
				(!calculatedAlignment.ShouldCollapse || shouldIgnoreSpaceBeforeToken))
			{
				// Collapsed tokens skip break rules so a short range stays on one line, but the
				// token that opens the collapse still runs them.
				RunBreakRules(token, alignmentSetsOnToken, calculatedAlignment);
			}
			// Takes the OffsetIfBroken scope that sorts first under TokenRangeComparer in
			// descending order; when nested scopes carry the rule, only that one is used.
			var mostSpecificScope = alignmentSetsOnToken
				.Where(set => set.Alignments.OffsetIfBroken != null)
				.OrderByDescending(scope => scope.TokenRange, new TokenRangeComparer())
				.Select(scope => scope.Alignments)
				.FirstOrDefault();
			if (mostSpecificScope != null)
			{
				calculatedAlignment.OffsetIfBroken = mostSpecificScope.OffsetIfBroken;
				// When this token starts a new line and offsetting is still off, the scope counts
				// as broken: ShouldOffset is turned on and, unless the token opens the scope,
				// earlier tokens of the scope that were placed without the offset are placed
				// again.
				if ((calculatedAlignment.LinesBefore > 0) && !calculatedAlignment.OffsetIfBroken.ShouldOffset)
				{
					calculatedAlignment.OffsetIfBroken.ShouldOffset = true;
					if (mostSpecificScope.TokenRange.Start != token)
					{
						var tokensBeforeCurrent = GetTokensBeforeToken(mostSpecificScope.TokenRange, _tokens, token);
						OffsetTokensBeforeCurrent(tokensBeforeCurrent);
					}
				}
			}

			// The anchor is recorded for wrapping even when ShouldRelativeAlign refuses the
			// alignment itself.
			var additionalTokenOffset = TryGetMostSpecificAlignmentSet(alignmentSetsOnToken, token);
			if (additionalTokenOffset != null)
			{
				var alignmentSet = additionalTokenOffset.Alignments;
				calculatedAlignment.RelativelyAlignedToTokenForWrapping = alignmentSet.Relative.AlignmentAnchor.Token;
				if (ShouldRelativeAlign(calculatedAlignment.Token, alignmentSet))
				{
					_relativeAligner.DoRelativeAlignment(token, calculatedAlignment, alignmentSet);
				}
			}
			// Example: in 'a ,b' with all three on one line, the comma loses its leading space and
			// gains a trailing one, giving 'a, b'. This is skipped when the comma or the next
			// token starts a line, or when the next token is a single-line comment.
			if (previousToken.IsOfType(TSqlTokenType.Comma))
			{
				if (calculatedAlignment.LinesBefore == 0 &&
					!token.IsOfType(TSqlTokenType.SingleLineComment) &&
					previousAlignment.LinesBefore == 0)
				{
					FixUpSingleLineCommaAlignment(previousAlignment);
				}
			}
			// This runs last because the column calculator reads LinesBefore, SpaceBefore, TabStop
			// and Column, which every earlier step may change.
			calculatedAlignment.ActualColumn = _tokenColumnCalculator.GetActualColumn(calculatedAlignment);
			return calculatedAlignment;
		}

		/// <summary>
		/// Returns false when the anchor is null or has no computed alignment yet, which also keeps
		/// RelativeAligner from indexing the map with a missing key; otherwise it returns false
		/// when the anchor's alignment collapses this token.
		/// </summary>
		private bool ShouldRelativeAlign(TSqlParserToken token, AlignmentSet alignmentSet)
		{
			var parserToken = alignmentSet.Relative.AlignmentAnchor.Token;
			if ((parserToken == null) || !_calculatedAlignmentsMap.ContainsKey(parserToken))
			{
				return false;
			}
			return !(_calculatedAlignmentsMap[parserToken]).CollapsesToken(token);
		}

		/// <summary>
		/// Places the scope's tokens before the current one again, each new column chained off the
		/// previous token's alignment, and skips whitespace. It stops after the first token that
		/// starts its own line: that token is moved and later ones are left. Every non-whitespace
		/// token must already be in the map, since the Dictionary indexer throws otherwise.
		/// </summary>
		private void OffsetTokensBeforeCurrent(IEnumerable<TSqlParserToken> tokensBeforeCurrent)
		{
			CalculatedAlignment previousAlignment = null;
			foreach (var tokenBefore in tokensBeforeCurrent)
			{
				if (tokenBefore.IsOfType(TSqlTokenType.WhiteSpace))
				{
					continue;
				}
				var alignment = _calculatedAlignmentsMap[tokenBefore];
				var offsetColumnAlignment = _offsetIfBrokenTokenColumnCalculator.GetNewColumnForAlignment(alignment,
					previousAlignment);
				alignment.ActualColumn = offsetColumnAlignment;
				if (alignment.LinesBefore > 0)
				{
					return;
				}
				previousAlignment = alignment;
			}
		}

		private static void FixUpSingleLineCommaAlignment(CalculatedAlignment previousAlignment)
		{
			if (previousAlignment.SpaceBefore)
			{
				previousAlignment.SpaceBefore = false;
				// The column drops by one only when the leading space is removed, so ActualColumn
				// stays in step with the text.
				previousAlignment.ActualColumn -= 1;
			}
			previousAlignment.SpaceAfter = true;
		}

		/// <summary>
		/// ChopAlways always chops, ChopIfLongOrMultipleItems chops only when the rule has several
		/// items, and SimpleWrap does nothing here; any other break type is ignored.
		/// </summary>
		private void RunBreakRules(TSqlParserToken token, IEnumerable<IRangeWithAlignments> scopes,
			CalculatedAlignment alignment)
		{
			foreach (var scope in scopes)
			{
				foreach (var rule in scope.Alignments.GetBreaksToApply())
				{
					switch (rule.BreakType)
					{
						case BreakType.ChopAlways:
							DoNonConditionalChop(token, rule, scope.Alignments, alignment);
							break;
						case BreakType.ChopIfLongOrMultipleItems:
							if (rule.HasMultipleItems)
							{
								DoNonConditionalChop(token, rule, scope.Alignments, alignment);
							}
							break;
						case BreakType.SimpleWrap:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Counts the line breaks kept from the source. With PreserveLineSpacingBetweenStatements
		/// the full source difference is kept around comments, after a semicolon, around GO and
		/// before end of file. Otherwise it is clamped: up to 2 before a comment and up to 1 after
		/// a comment or semicolon, so 5 source lines before a comment give 2. Every other pair gets
		/// 0, which leaves breaks to the layout rules.
		/// </summary>
		private int GetNumberOfNewLinesToInsert(TSqlParserToken previousToken, TSqlParserToken currentToken)
		{
			var diff = currentToken.LineDifference(previousToken);
			if (_options.PreserveLineSpacingBetweenStatements)
			{
				if (previousToken.IsComment() || currentToken.IsComment())
				{
					return diff;
				}
				if (previousToken.IsOfType(TSqlTokenType.Semicolon))
				{
					return diff;
				}
				if (previousToken.IsOfType(TSqlTokenType.Go) || currentToken.IsOfType(TSqlTokenType.Go))
				{
					return diff;
				}
				if (currentToken.IsOfType(TSqlTokenType.EndOfFile))
				{
					return diff;
				}
			}
			else
			{
				if (currentToken.IsComment())
				{
					return diff.Clamp(0, 2);
				}
				if (previousToken.IsComment())
				{
					return diff.Clamp(0, 1);
				}
				if (previousToken.IsOfType(TSqlTokenType.Go) && currentToken.IsOfType(TSqlTokenType.Go))
				{
					// Example: with one empty line allowed after a batch separator and 4 source
					// lines between the GO tokens, min(1 + 1, 4) = 2 breaks are kept.
					return Math.Min(_options.NumberOfEmptyLinesAfterBatchSeparator + 1, diff);
				}
				if (previousToken.IsOfType(TSqlTokenType.Semicolon))
				{
					return diff.Clamp(0, 1);
				}
			}
			return 0;
		}

		/// <summary>
		/// Values are merged with Max and OR, so several scopes on one token can only add breaks
		/// and spaces. Before-values apply only where a scope starts, and SpaceAfter only where it
		/// ends. Offsets from nested scopes add up, but a scope with a relative rule leaves its
		/// offset to RelativeAligner, which reads it there.
		/// </summary>
		private static void AggregateWhitespaceAndOffsetAlignments(CalculatedAlignment alignment,
			IRangeWithAlignments scope)
		{
			if (scope.Alignments.Whitespace != null)
			{
				var whitespaceRule = scope.Alignments.Whitespace;
				if (scope.TokenRange.Start == alignment.Token)
				{
					alignment.LinesBefore = Math.Max(alignment.LinesBefore, whitespaceRule.LineBreaksBefore);
					alignment.SpaceBefore |= whitespaceRule.SpaceBefore;
					alignment.TabStop |= whitespaceRule.TabStop;
				}
				if (scope.TokenRange.End == alignment.Token)
				{
					alignment.SpaceAfter |= whitespaceRule.SpaceAfter;
				}
			}
			if ((scope.Alignments.Offset != null) && (scope.Alignments.Relative == null))
			{
				var offset = scope.Alignments.Offset;
				alignment.Column += offset.Offset;
			}
		}

		/// <summary>
		/// A token that is one of the rule's break points gets a line break even when collapsed,
		/// and collapsed tokens stop there. Otherwise the scope's offsetting is switched on, every
		/// break point's alignment set gets SetWhitespace(1, false, false, false), and the rule is
		/// marked Performed.
		/// </summary>
		private void DoNonConditionalChop(TSqlParserToken token, BreakRule breakRule, AlignmentSet alignmentSet,
			CalculatedAlignment alignment)
		{
			if (breakRule.BreakPoints.Contains(token))
			{
				alignment.LinesBefore = Math.Max(alignment.LinesBefore, 1);
			}
			if (alignment.ShouldCollapse)
			{
				return;
			}
			if (alignmentSet.OffsetIfBroken != null)
			{
				alignmentSet.OffsetIfBroken.ShouldOffset = true;
			}
			foreach (var breakPoint in breakRule.BreakPoints)
			{
				_alignmentSets.GetOrCreateAlignmentSet(breakPoint).SetWhitespace(1, false, false, false);
			}
			breakRule.Performed = true;
		}

		/// <summary>
		/// Walks the relative scopes in descending TokenRangeComparer order and returns the first
		/// whose anchor is not the token itself (compared by Offset). If every anchor is the token,
		/// the last scope is returned, and null when no scope has a relative rule. Example: scope A
		/// anchored on the token followed by scope B anchored elsewhere gives B.
		/// </summary>
		private static IRangeWithAlignments TryGetMostSpecificAlignmentSet(IEnumerable<IRangeWithAlignments> scopes,
			TSqlParserToken token)
		{
			var alignmentSets = scopes
				.Where(set => set.Alignments.Relative != null)
				.OrderByDescending(scope => scope.TokenRange, new TokenRangeComparer());

			IRangeWithAlignments mostSpecificScope = null;
			foreach (var set in alignmentSets)
			{
				mostSpecificScope = set;
				if (set.Alignments.Relative.AlignmentAnchor.Token.Offset != token.Offset)
				{
					break;
				}
			}
			return mostSpecificScope;
		}

		/// <summary>
		/// Parenthesis-contents rules measure only the tokens strictly inside the range, while
		/// other rules include both ends. The length test sets ShouldCollapse only on the first
		/// call, but the walk below runs on every call and can only turn collapsing off.
		/// </summary>
		private void UpdateShouldCollapseRule(CollapseIfShortRule collapseIfShortRule,
			TokenWhitespaceSeparationRules tokenWhitespaceSeparationRules, TokenRange tokenRange,
			IList<TSqlParserToken> tokens)
		{
			IList<TSqlParserToken> nonWhitespaceTokensBetween;
			if (collapseIfShortRule.IsCollapseParenthesisContents)
			{
				nonWhitespaceTokensBetween = tokens
					.NonWhitespaceTokensBetween(tokenRange.Start, tokenRange.End, includeStart: false, includeEnd: false)
					.ToList();
			}
			else
			{
				nonWhitespaceTokensBetween = tokens
					.NonWhitespaceTokensBetween(tokenRange.Start, tokenRange.End, includeStart: true, includeEnd: true)
					.ToList();
			}
			if (!collapseIfShortRule.Performed)
			{
				collapseIfShortRule.ShouldCollapse =
					!nonWhitespaceTokensBetween.IsLengthOverCharacterCount(tokenWhitespaceSeparationRules,
						collapseIfShortRule.CharacterCount);
			}
			collapseIfShortRule.Performed = true;
			// Adds each token's text length, plus one for each space ShouldHaveSpaceBetween asks
			// for. Reaching CharacterCount exactly, or any pair that must sit on separate lines,
			// cancels the collapse; with CharacterCount 10, tokens and spaces totalling 10 do not
			// collapse.
			var addedCharacters = 0;
			TSqlParserToken lastToken = null;
			foreach (var token in nonWhitespaceTokensBetween)
			{
				addedCharacters += token.Text.Length;
				if (ShouldHaveSpaceBetween(tokenWhitespaceSeparationRules, lastToken, token))
				{
					addedCharacters++;
				}
				if ((addedCharacters >= collapseIfShortRule.CharacterCount) ||
					(tokenWhitespaceSeparationRules.ShouldHaveNewLineBetween(lastToken, token)))
				{
					collapseIfShortRule.ShouldCollapse = false;
					return;
				}
				lastToken = token;
			}
		}

		/// <summary>
		/// Comparison checks come before the parenthesis checks, so ') =' uses the comparison
		/// Before setting, not the parenthesis After setting.
		/// </summary>
		private bool ShouldHaveSpaceBetween(TokenWhitespaceSeparationRules tokenWhitespaceSeparationRules,
			TSqlParserToken lastToken, TSqlParserToken token)
		{
			if (IsComparisonToken(lastToken) && IsComparisonToken(token))
			{
				// Comparison operators need to pass their spacing through TokenWhitespaceSeparationRules to
				// ensure the spacing between '<' and '>' is not incorrectly treated as a spaceship '<>' operator
				return tokenWhitespaceSeparationRules.ShouldHaveSpaceBetween(lastToken, token);
			}
			if (IsComparisonToken(token))
			{
				return _options.SpacesAroundComparisonOperators.Before;
			}
			if (IsComparisonToken(lastToken))
			{
				return _options.SpacesAroundComparisonOperators.After;
			}
			if (token.IsOfType(TSqlTokenType.LeftParenthesis))
			{
				return _options.SpacesAroundParentheses.Before;
			}
			if (lastToken != null && lastToken.IsOfType(TSqlTokenType.RightParenthesis))
			{
				return _options.SpacesAroundParentheses.After;
			}
			return tokenWhitespaceSeparationRules.ShouldHaveSpaceBetween(lastToken, token);
		}

		private static bool IsComparisonToken(TSqlParserToken token)
		{
			if (token == null)
			{
				return false;
			}
			return token.IsOfType(TSqlTokenType.EqualsSign) ||
				token.IsOfType(TSqlTokenType.GreaterThan) ||
				token.IsOfType(TSqlTokenType.LessThan);
		}

		/// <summary>
		/// Returns the range's tokens, whitespace included, from its start up to but not including
		/// token; if token is not in the range, all of them are returned.
		/// </summary>
		private static IEnumerable<TSqlParserToken> GetTokensBeforeToken(TokenRange tokenRange,
			IList<TSqlParserToken> scriptTokenStream, TSqlParserToken token)
		{
			var tokensInRange = tokenRange.AsFakeFragment(scriptTokenStream).GetAllTokens();
			return tokensInRange.TakeWhile(tokenInRange => token != tokenInRange);
		}
	}

	internal class RelativeAligner
	{
		private readonly Dictionary<TSqlParserToken, CalculatedAlignment> _calculatedAlignmentsMap;

		public RelativeAligner(Dictionary<TSqlParserToken, CalculatedAlignment> calculatedAlignmentsMap)
		{
			_calculatedAlignmentsMap = calculatedAlignmentsMap;
		}

		/// <summary>
		/// The offset and anchor are recorded on every call. The column is moved only when the
		/// alignment has no OffsetIfBroken or its ShouldOffset is on, the anchor is not the token
		/// itself, and the anchor's text holds no new line. RelativeAlignmentOffset is then
		/// replaced by the real distance from the anchor's column.
		/// </summary>
		public void DoRelativeAlignment(TSqlParserToken token, CalculatedAlignment alignment,
			AlignmentSet alignmentSet)
		{
			var relativeAligner = alignmentSet.Relative;
			var offset = alignmentSet.Offset?.Offset ?? 0;
			alignment.RelativeAlignmentOffset = offset;
			alignment.RelativelyAlignedToToken = relativeAligner.AlignmentAnchor.Token;
			var shouldOffsetIfBroken = alignment.OffsetIfBroken?.ShouldOffset ?? true;
			if (!shouldOffsetIfBroken)
			{
				return;
			}
			var relativeTo = relativeAligner.AlignmentAnchor.Token;
			if ((relativeTo.Offset != token.Offset) && !relativeTo.HasNewLines())
			{
				var calculatedAlignment = _calculatedAlignmentsMap[relativeTo];
				// Example with anchor 'SELECT' at column 10, token 'FROM' and offset 0:
				// RightAlignedToStart gives 10 - 4 = 6, so the token ends where the anchor starts;
				// RightAligned gives 10 + 6 - 4 = 12, so both end together; LeftAligned gives 10.
				// The offset is subtracted only for RightAlignedToStart. LeftAlignedAfterSpace
				// lands one column past LeftAlignedToEnd, and both use AlignmentAnchor.Length.
				switch (relativeAligner.Alignment)
				{
					case AlignmentType.RightAlignedToStart:
						alignment.Column = (calculatedAlignment.ActualColumn - token.Text.Length) - offset;
						break;
					case AlignmentType.RightAligned:
						alignment.Column = (calculatedAlignment.ActualColumn + relativeTo.Text.Length -
											token.Text.Length) + offset;
						break;
					case AlignmentType.LeftAligned:
						alignment.Column = calculatedAlignment.ActualColumn + offset;
						break;
					case AlignmentType.LeftAlignedToEnd:
						alignment.Column = (calculatedAlignment.ActualColumn + relativeAligner.AlignmentAnchor.Length) +
											offset;
						break;
					case AlignmentType.LeftAlignedAfterSpace:
						alignment.Column = (calculatedAlignment.ActualColumn + relativeAligner.AlignmentAnchor.Length + 1) +
											offset;
						break;
					default:
						throw new ArgumentOutOfRangeException("Alignment");
				}
				alignment.RelativeAlignmentOffset = alignment.Column - calculatedAlignment.ActualColumn;
			}
		}
	}

	internal static class SimpleWrapExpander
	{
		/// <summary>
		/// Each break point of a simple-wrap rule gets its own range. The range ends at the token
		/// GetNonWhitespaceTokensBeforeToken yields first for the next break point; for the last
		/// break point it ends at the scope end, or at the point itself when the scope ends before
		/// it. A simple-wrap rule with the same name that breaks on that point is added to each
		/// range.
		/// </summary>
		public static void ExpandSimpleWrapIntoChopIfLong(AlignmentSets alignmentSets, IList<TSqlParserToken> tokens)
		{
			// The sets are copied to a list before looping, because the loop calls
			// GetOrCreateAlignmentSet on the same collection.
			var alignmentsThatHaveSimpleWraps = alignmentSets.ToList();
			foreach (var alignmentSet in alignmentsThatHaveSimpleWraps)
			{
				var wrapMultiItemBreaks = alignmentSet.Alignments.Breaks
					.Where(breakRule => breakRule.BreakType == BreakType.SimpleWrap)
					.ToList();
				foreach (var wrapMultiItemBreak in wrapMultiItemBreaks)
				{
					var breakPoints = wrapMultiItemBreak.BreakPoints.ToList();
					foreach (var breakPoint in breakPoints)
					{
						TSqlParserToken tokenToConsiderEndingOn;
						var next = breakPoints.ItemAfter(breakPoint);
						if (next != null)
						{
							tokenToConsiderEndingOn = new FakeFragment(tokens)
								.GetNonWhitespaceTokensBeforeToken(next, false)
								.FirstOrDefault();
						}
						else
						{
							tokenToConsiderEndingOn = alignmentSet.TokenRange.End;
							if (tokenToConsiderEndingOn.Offset < breakPoint.Offset)
							{
								tokenToConsiderEndingOn = breakPoint;
							}
						}
						var alignmentScope = new TokenRange(breakPoint, tokenToConsiderEndingOn);
						alignmentSets
							.GetOrCreateAlignmentSet(alignmentScope)
							.AddSimpleWrapBreakRule(wrapMultiItemBreak.Name)
							.BreakOn(breakPoint);
					}
				}
			}
		}
	}
}
