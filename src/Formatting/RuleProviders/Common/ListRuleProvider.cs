/*
 * Sets up alignment and line-break rules for a comma-separated list of SQL fragments, so that a
 * later layout pass can place each item, comma and comment. The constructor combines explicit
 * arguments with LayoutOptions, and the static factories pick those arguments for particular list
 * kinds. AlignTo walks the items in order and registers every rule in the shared AlignmentSets.
 * The first item is aligned to a given token. Each later item then gets its comma's spacing,
 * breaking and alignment. Comments next to a comma are swapped across it to suit the chosen comma
 * placement, and item comments can be linked so they line up vertically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders.Common
{
	internal class ListRuleProvider
	{
		private readonly AlignmentSets _alignments;

		private readonly LayoutOptions _options;
		/// <summary>
		/// Break rule for the items after the first; the constructor never leaves this as Never.
		/// </summary>
		private readonly BreakType _subsequentItemsBreakType;
		private readonly bool _suppressNewLines;
		public BreakType FirstListItemBreakType { get; }
		public bool IndentListItems { get; }

		/// <summary>
		/// Each null argument falls back to the matching LayoutOptions value. suppressNewLines is
		/// true only when passed as true, and null counts as false.
		/// </summary>
		public ListRuleProvider(AlignmentSets alignments, LayoutOptions options, BreakType? firstItemBreakType = null, BreakType? subsequentItemsBreakType = null, bool? indentListItems = null, bool? 
			suppressNewLines = null)
		{
			_alignments = alignments;
			_options = options;
			FirstListItemBreakType = firstItemBreakType ?? options.FirstListItemBreakType;
			IndentListItems = indentListItems ?? options.IndentListItems;
			_subsequentItemsBreakType = subsequentItemsBreakType ?? options.SubsequentListItemsBreakType;
			// A Never here becomes SimpleWrap, so even the NoBreaking factory's later items can
			// still wrap.
			if (_subsequentItemsBreakType == BreakType.Never)
				_subsequentItemsBreakType = BreakType.SimpleWrap;
			_suppressNewLines = suppressNewLines == true;
		}

		/// <summary>
		/// Call once per list, in item order, with the fragments as separated by commas in the
		/// token stream. An empty sequence throws at First(). tokenToAlignTo is the anchor for the
		/// first item, and for later items unless they are vertically aligned to the first.
		/// </summary>
		public void AlignTo(IEnumerable<TSqlFragment> fragments, TSqlParserToken tokenToAlignTo, bool allowTabs = true)
		{
			var fragmentList = fragments.ToList();
			var firstFragment = fragmentList.First();

			var fragmentRange = TokenRange.CreateFromFragments(fragmentList);
			// One break rule covers the whole list; each later item's comma or first token is
			// registered on it as a break point below.
			var subsequentItemsBreaker = _alignments.GetOrCreateAlignmentSet(fragmentRange)
				.AddBreakRule(_suppressNewLines ? BreakType.Never : _subsequentItemsBreakType, "ListFormatter_Items", fragmentList.Count);

			// Collects item comments so they can be aligned in one column when
			// VerticallyAlignListItemComments is set.
			var commentAlignmentGroup = _alignments.GetOrCreateAlignmentSet(firstFragment)
				.AddVerticallyLinkedTokens();

			// A list that opens with a parenthesis gets no first-item break here.
			if (!ShouldUseParenthesisBreaking(firstFragment))
			{
				_alignments.GetOrCreateAlignmentSet(firstFragment)
					.AddBreakRule(_suppressNewLines ? BreakType.Never : FirstListItemBreakType, null, fragmentList.Count)
					.BreakOn(firstFragment.GetNonWhitespaceTokens().FirstNonComment());
			}

			FormatFragment(firstFragment, tokenToAlignTo, allowTabs);

			var lastFragment = firstFragment;

			foreach (var fragment in fragmentList.Skip(1))
			{
				var commaBeforeFragment = fragment.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.Comma);

				// Returning here also skips AlignTrailingComment at the end.
				if (commaBeforeFragment == null)
				{
					//means there's a comment following the last item, after everything else has been aligned
					return;
				}

				_alignments.GetOrCreateAlignmentSet(commaBeforeFragment).SetWhitespace(_options.SpacesAroundCommas);

				var lastNonWhitespaceToken = fragment.GetNonWhitespaceTokensBeforeToken(commaBeforeFragment, false).FirstOrDefault();
				// Comments between the previous item and the comma, and below, between the comma
				// and this item; each run stops at the first non-comment token.
				var commentTokensBeforeFragment = GetCommentTokens(fragment.GetNonWhitespaceTokensBeforeToken(commaBeforeFragment, false)).ToList();
				var commentTokensAfterFragment = GetCommentTokens(fragment.GetNonWhitespaceTokensAfterToken(commaBeforeFragment, false)).ToList();

				// Comments are moved and aligned only when this item starts on a different line
				// from the previous one; items that share a line keep their comments in place.
				if (fragment.StartLine != lastFragment.StartLine)
				{
					if (_options.PlaceCommasBeforeListItems)
					{
						SwapCommentsWithCommasAtStart(fragment, commaBeforeFragment, commentTokensAfterFragment, subsequentItemsBreaker, firstFragment, tokenToAlignTo, allowTabs);
					}
					else
					{
						SwapCommentsWithCommasAtEnd(fragment, commaBeforeFragment, commentTokensBeforeFragment, subsequentItemsBreaker, firstFragment, tokenToAlignTo, allowTabs);
					}


					if (_options.VerticallyAlignListItemComments)
					{
						foreach (var commentToken in commentTokensBeforeFragment)
						{
							commentAlignmentGroup.AddAlignmentPoint(commentToken);
						}
						foreach (var commentToken in commentTokensAfterFragment)
						{
							commentAlignmentGroup.AddAlignmentPoint(commentToken);
						}
					}
				}

				if (_options.PlaceCommasBeforeListItems)
				{
					subsequentItemsBreaker.BreakOn(commaBeforeFragment);
					// First non-comment token of the fragment's reversed token sequence, so the
					// range built below runs from the comma to the end of the item.
					var lastTokenBeforeComma = fragment.GetNonWhitespaceTokensReversed().FirstNonComment();
					AlignToCommaAlignmentOption(fragment, commaBeforeFragment, firstFragment, tokenToAlignTo, allowTabs,
						new TokenRange(commaBeforeFragment, lastTokenBeforeComma));
				}
				else
				{
					//move comma to be just after previous fragment
					commaBeforeFragment.Line = lastNonWhitespaceToken.Line + lastNonWhitespaceToken.Text.NumberOfNewLines();
					subsequentItemsBreaker.BreakOn(fragment.GetNonWhitespaceTokens().FirstOrDefault());
					FormatSubsequentFragment(fragment, firstFragment, tokenToAlignTo, allowTabs);
				}
				lastFragment = fragment;
			}

			AlignTrailingComment(fragmentList.Last(), commentAlignmentGroup);
		}

		/// <summary>
		/// Used when commas lead items: moves the comments that sit between the comma and the item
		/// so that the comma ends up directly before the item. Any comment tag in the run leaves
		/// the whole run untouched.
		/// </summary>
		private void SwapCommentsWithCommasAtStart(TSqlFragment fragment, TSqlParserToken previousComma, IList<TSqlParserToken> commentTokensToSwap, BreakRule subsequentItemsBreaker, TSqlFragment firstFragment, TSqlParserToken tokenToAlignTo, bool allowTabs)
		{
			if (commentTokensToSwap.Any(token => token.IsCommentTag()))
				return;

			foreach (var comment in commentTokensToSwap)
			{
				var originalLine = comment.Line;
				var nonWhitespaceCommentTokensFrom = fragment.GetNonWhitespaceTokensBeforeToken(comment, false);
				// True when the comment is not on the same line as the nearest non-comment token
				// before it, that is, the comment has a line to itself.
				var commentIsTrailing = nonWhitespaceCommentTokensFrom.FirstNonComment().Line != comment.Line;

				// Swapping each comment in turn with the same comma walks the comma past the whole
				// run. For example, comma c1 c2 becomes c1 comma c2 and then c1 c2 comma.
				ListHelpers.Swap(fragment.ScriptTokenStream, previousComma, comment);
				_alignments.GetOrCreateAlignmentSet(comment)
					.SwapToken(previousComma);
				comment.Line = Math.Max(comment.Line, originalLine - 1);

				if (commentIsTrailing)
				{
					subsequentItemsBreaker.BreakOn(comment);
					// The moved comment is broken and aligned like a comma-led item.
					AlignToCommaAlignmentOption(fragment, comment, firstFragment, tokenToAlignTo, allowTabs, comment);
				}
			}
		}

		/// <summary>
		/// Used when commas trail items: moves the comma ahead of the comments that sit between the
		/// previous item and the comma. Because the comments are read nearest-first, prev c1 c2
		/// comma becomes prev comma c1 c2. Any comment tag in the run leaves the whole run
		/// untouched.
		/// </summary>
		private void SwapCommentsWithCommasAtEnd(TSqlFragment fragment, TSqlParserToken previousComma, IList<TSqlParserToken> commentTokensToSwap, BreakRule subsequentItemsBreaker, TSqlFragment firstFragment, TSqlParserToken tokenToAlignTo, bool allowTabs)
		{
			if (commentTokensToSwap.Any(token => token.IsCommentTag()))
				return;

			foreach (var comment in commentTokensToSwap)
			{
				var originalLine = comment.Line;
				var nonWhitespaceCommentTokensFrom = fragment.GetNonWhitespaceTokensBeforeToken(comment, false);
				var commentIsTrailing = nonWhitespaceCommentTokensFrom.FirstNonComment().Line != comment.Line;

				ListHelpers.Swap(fragment.ScriptTokenStream, previousComma, comment);
				_alignments.GetOrCreateAlignmentSet(previousComma).SwapToken(comment);
				comment.Line = Math.Min(comment.Line, originalLine + 1);

				if (commentIsTrailing)
				{
					subsequentItemsBreaker.BreakOn(comment);
					// The range from the comma to the comment is laid out as if it were a list
					// item.
					var fakeFragment = new FakeFragment(fragment.ScriptTokenStream, previousComma, comment);
					FormatSubsequentFragment(fakeFragment, firstFragment, tokenToAlignTo, allowTabs);
				}
			}
		}


		/// <summary>
		/// Yields the leading run of comment tokens from the sequence and stops at the first token
		/// that is not a comment, or at the end. It re-reads the sequence by index on each step.
		/// </summary>
		private static IEnumerable<TSqlParserToken> GetCommentTokens(IEnumerable<TSqlParserToken> commentTokenProvider)
		{
			var currentCommentToken = commentTokenProvider.FirstOrDefault().IfComment();
			var index = 1;
			while (currentCommentToken != null)
			{
				yield return currentCommentToken;
				currentCommentToken = commentTokenProvider.ElementAtOrDefault(index).IfComment();
				index++;
			}
		}

		/// <summary>
		/// Places a comma-led item according to CommaAlignment. Any other value adds no rule.
		/// </summary>
		private void AlignToCommaAlignmentOption(TokenRange tokenRange, TSqlParserToken firstToken, TSqlFragment firstFragment, TSqlParserToken tokenToAlignTo, bool allowTabs, TokenRange fragmentIncludingComma)
		{
			var commaAlignment = _options.CommaAlignment;
			switch (commaAlignment)
			{
				// The comma lines up with the anchor token, and the item is laid out on its own.
				case CommaAlignment.ToStatement:
					_alignments.GetOrCreateAlignmentSet(firstToken)
						.SetRelativeAlignment(tokenToAlignTo, AlignmentType.LeftAligned);
					FormatSubsequentFragment(tokenRange, firstFragment, tokenToAlignTo, allowTabs);
					break;
				case CommaAlignment.ToList:
					FormatSubsequentFragment(fragmentIncludingComma, firstFragment, tokenToAlignTo, allowTabs);
					// The item is laid out with its comma and then shifted left by the comma's
					// width, plus one more when a space follows the comma. This lets the item text
					// line up with the other items.
					_alignments.GetOrCreateAlignmentSet(fragmentIncludingComma)
						.AddOffset(_options.SpacesAroundCommas.After ? -2 : -1);
					break;
				// The comma and the item are laid out together as one item.
				case CommaAlignment.AsPartOfList:
					FormatSubsequentFragment(fragmentIncludingComma, firstFragment, tokenToAlignTo, allowTabs);
					break;
				default: return;
			}
		}

		/// <summary>
		/// With VerticallyAlignListItems set, the item is left-aligned to the first item; otherwise
		/// it is placed the same way as the first item.
		/// </summary>
		private void FormatSubsequentFragment(TokenRange tokenRange, TSqlFragment firstFragment, TSqlParserToken tokenToAlignTo, bool allowTabs)
		{
			if (_options.VerticallyAlignListItems)
			{
				_alignments.GetOrCreateAlignmentSet(tokenRange)
					.SetRelativeAlignment(firstFragment, AlignmentType.LeftAligned);
			}
			else
			{
				FormatFragment(tokenRange, tokenToAlignTo, allowTabs);
			}
		}

		private static bool ShouldUseParenthesisBreaking(TSqlFragment firstFragment)
		{
			if (firstFragment is FileDeclaration)
				return false;

			if (firstFragment is BooleanParenthesisExpression)
				return false;

			return firstFragment.GetNonWhitespaceTokens().FirstNonComment().IsOfType(TSqlTokenType.LeftParenthesis);
		}

		private void FormatFragment(TokenRange tokenRange, TSqlParserToken tokenToAlignTo, bool allowTabs)
		{
			var alignmentSet = _alignments.GetOrCreateAlignmentSet(tokenRange);
			alignmentSet.SetRelativeAlignment(tokenToAlignTo, AlignmentType.LeftAligned);
			// Tab indentation needs both IndentListItems and the caller's allowTabs.
			if (IndentListItems && allowTabs)
				alignmentSet.IndentByTab(_options);
		}

		private void AlignTrailingComment(TSqlFragment fragment, VerticallyLinkedTokensRule commentAlignmentGroup)
		{
			if (_options.VerticallyAlignListItemComments)
			{
				// Looks past the last item for the first semicolon or single-line comment; if a
				// semicolon comes first, no comment is found.
				var trailingComment = fragment.ScriptTokenStream
					.Skip(fragment.LastTokenIndex + 1)
					.SkipWhile(t => !t.IsOfType(TSqlTokenType.Semicolon, TSqlTokenType.SingleLineComment))
					.FirstOrDefault()
					.IfComment();

				// The comment is aligned only if it sits on the same line as the item's last
				// non-comment token.
				if (trailingComment != null && trailingComment.LineDifference(fragment.GetNonWhitespaceTokensReversed().FirstNonComment()) == 0)
					commentAlignmentGroup.AddAlignmentPoint(trailingComment);
			}
		}

		public static ListRuleProvider FunctionCall(AlignmentSets alignments, LayoutOptions options)
		{
			return new ListRuleProvider(alignments, options, BreakType.SimpleWrap, options.FunctionArgumentsBreakType);
		}

		public static ListRuleProvider CreateTable(AlignmentSets alignments, LayoutOptions options)
		{
			// Every column after the first breaks onto its own line.
			return new ListRuleProvider(alignments, options, options.CreateAlterParenthesisLayout.ContentsBreakType(), BreakType.ChopAlways, options.CreateAlterIndentParenthesisedExpression);
		}

		public static ListRuleProvider Parenthesised(AlignmentSets alignments, LayoutOptions options)
		{
			return new ListRuleProvider(alignments, options, options.ParenthesisLayout.ContentsBreakType(), indentListItems: options.IndentParenthesisedExpression);
		}

		public static ListRuleProvider NoBreaking(AlignmentSets alignments, LayoutOptions options)
		{
			// Through the constructor, the later items still get SimpleWrap; only the first item
			// never breaks.
			return new ListRuleProvider(alignments, options, BreakType.Never, BreakType.Never);
		}

		public static ListRuleProvider ForCreateAlterStatement(AlignmentSets alignments, LayoutOptions options)
		{
			return new ListRuleProvider(alignments, options, options.CreateAlterParenthesisLayout.ContentsBreakType(), options.SubsequentListItemsBreakType,
				options.CreateAlterIndentParenthesisedExpression);
		}

		public static ListRuleProvider ForInsertColumnList(AlignmentSets alignments, LayoutOptions options)
		{
			return new ListRuleProvider(alignments, options, options.InsertColumnListParenthesisLayout.ContentsBreakType(), options
					.SubsequentInsertColumnsListItemsBreakType,
				options.IndentInsertColumnListsParenthesisedExpression);
		}

		public static ListRuleProvider ForInsertValues(AlignmentSets alignments, LayoutOptions options)
		{
			return new ListRuleProvider(alignments, options, options.InsertValuesListParenthesisLayout.ContentsBreakType(), options.SubsequentInsertValuesListItemsBreakType,
				options.IndentInsertValuesListsParenthesisedExpression);
		}
	}
}
