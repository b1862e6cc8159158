/*
 * Formats T-SQL join table references by adding break, whitespace and relative-alignment rules to
 * a shared AlignmentSets collection, as LayoutOptions directs. Qualified and unqualified joins
 * both pass first through FormatJoinTableReference. That step can break before the join keywords
 * and align the second table. It also aligns the join keywords to the clause start: FROM, USING,
 * or the join keywords before this join. Qualified joins then add rules for the second table, the
 * ON keyword and the search condition, picking anchor tokens by the join break type. Parent
 * clauses are found through the alignment FragmentStack, so their ancestors must already be on
 * that stack when ProvideFor runs.
 */
#nullable enable
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleProviders.Common.AlignmentOption;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Linq;

namespace Format.Engine.Formatting.RuleProviders
{
	internal class JoinRuleProvider : IRuleProvider<QualifiedJoin>, IRuleProvider<UnqualifiedJoin>
	{
		/// <summary>
		/// Keywords that can make up a join operator; IfOfType keeps a neighbouring token only when
		/// it is one of these, so a null result means no join keyword sits there.
		/// </summary>
		private static readonly TSqlTokenType[] s_JoinTokenTypes =
		{
			TSqlTokenType.Inner, TSqlTokenType.Left, TSqlTokenType.Right, TSqlTokenType.Full, TSqlTokenType.Outer,
			TSqlTokenType.Cross, TSqlTokenType.Join
		};

		private readonly AliasRuleProvider _aliasRuleProvider;

		private readonly AlignmentSets _alignments;

		private readonly ClauseAlignmentRuleProvider _joinClauseRuleProvider;

		private readonly LayoutOptions _options;

		public JoinRuleProvider(AlignmentSets alignments, LayoutOptions options)
		{
			_alignments = alignments;
			_options = options;
			// The join keywords use the JoinClauseAlignment setting instead of a general clause
			// alignment.
			_joinClauseRuleProvider = new ClauseAlignmentRuleProvider(_alignments, _options, _options.JoinClauseAlignment);
			_aliasRuleProvider = new AliasRuleProvider(_alignments, _options);
		}

		public void ProvideFor(QualifiedJoin fragment)
		{
			FormatJoinTableReference(fragment);
			// Under ChopAlways the anchors come from the tokens between the two tables: the first
			// keyword after the first table (LEFT in "a LEFT OUTER JOIN b") and the keyword just
			// before the second table (JOIN); either is null if that neighbour is not a join
			// keyword.
			TSqlParserToken firstJoinToken = fragment.FirstTableReference.GetNonWhitespaceTokensAfterFragment().FirstNonComment().IfOfType(s_JoinTokenTypes);
			TSqlParserToken joinToken = fragment.SecondTableReference.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(s_JoinTokenTypes);
			bool isChopAlways = _options.JoinBreakType == BreakType.ChopAlways;
			// Otherwise both anchors come from a search of the whole fragment, whose tokens begin
			// with the first table; when the first table is itself a join, this finds that nested
			// join's keywords first.
			if (!isChopAlways)
			{
				firstJoinToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(s_JoinTokenTypes);
				joinToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Join);
			}
			// In a chain the first table reference is itself a join; the keyword found here is the
			// same token as firstJoinKeyword under ChopAlways, and its whitespace is set to 2.
			if (isChopAlways && _options.InsertEmptyLineBetweenJoins && fragment.FirstTableReference is QualifiedJoin)
			{
				TSqlParserToken nextJoinToken = fragment.FirstTableReference.GetNonWhitespaceTokensAfterFragment().FirstNonComment().IfOfType(s_JoinTokenTypes);
				_alignments.GetOrCreateAlignmentSet(nextJoinToken).SetWhitespace(2);
			}
			// Indents follow where the join line starts: the join keyword when each join is
			// chopped onto its own line, otherwise the first token of the first table.
			TSqlParserToken indentAnchorToken = isChopAlways ? firstJoinToken : fragment.FirstTableReference.GetNonWhitespaceTokens().FirstNonComment();
			if (_options.PlaceJoinTableOnNewLine)
			{
				_alignments.GetOrCreateAlignmentSet(fragment.SecondTableReference).AddBreakRule(BreakType.ChopAlways).BreakOn(fragment.SecondTableReference);
				AlignmentSet secondTableAlignmentSet = _alignments.GetOrCreateAlignmentSet(fragment.SecondTableReference);
				secondTableAlignmentSet.SetRelativeAlignment(indentAnchorToken, AlignmentType.LeftAligned);
				if (_options.IndentJoinTable)
				{
					secondTableAlignmentSet.IndentByTab(_options);
				}
			}
			// Null when the token before the search condition is not ON.
			TSqlParserToken onToken = fragment.SearchCondition.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.On);
			BooleanExpression searchCondition = fragment.SearchCondition;
			if (_options.PlaceJoinOnKeywordOnANewLine)
			{
				// The break rule is attached to the join fragment but targets the ON token, which
				// then gets its own alignment set.
				_alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(BreakType.ChopAlways).BreakOn(onToken);
				AlignmentSet onAlignmentSet = _alignments.GetOrCreateAlignmentSet(onToken);
				switch (_options.JoinOnAlignment)
				{
				case JoinOnAlignment.ToJoin:
					onAlignmentSet.SetRelativeAlignment(firstJoinToken, AlignmentType.LeftAligned);
					break;
				case JoinOnAlignment.RightAlignedToJoin:
					onAlignmentSet.SetRelativeAlignment(joinToken, AlignmentType.RightAligned);
					break;
				case JoinOnAlignment.RightAlignedToInner:
					onAlignmentSet.SetRelativeAlignment(firstJoinToken, AlignmentType.RightAligned);
					break;
				// Aligns to the second table only when that table is known to start a line, either
				// on its own line or through a chopped join; otherwise the first table is used.
				case JoinOnAlignment.ToJoinTable:
					if (_options.PlaceJoinTableOnNewLine || isChopAlways)
					{
						onAlignmentSet.SetRelativeAlignment(fragment.SecondTableReference, AlignmentType.LeftAligned);
					}
					else
					{
						onAlignmentSet.SetRelativeAlignment(fragment.FirstTableReference, AlignmentType.LeftAligned);
					}
					break;
				// Indents one tab from the second table when it has its own line, or else from the
				// indent anchor.
				case JoinOnAlignment.TabbedFromJoin:
				{
					if (_options.PlaceJoinTableOnNewLine)
					{
						onAlignmentSet.SetRelativeAlignment(fragment.SecondTableReference, AlignmentType.LeftAligned);
						onAlignmentSet.IndentByTab(_options);
					}
					else
					{
						onAlignmentSet.SetRelativeAlignment(indentAnchorToken, AlignmentType.LeftAligned);
						onAlignmentSet.IndentByTab(_options);
					}
					break;
				}
				}
			}
			// The condition's break follows JoinConditionBreakType, whether or not ON was moved to
			// a new line.
			_alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(_options.JoinConditionBreakType).BreakOn(searchCondition);
			AlignmentSet searchConditionAlignmentSet = _alignments.GetOrCreateAlignmentSet(searchCondition);
			switch (_options.JoinOnConditionAlignment)
			{
			case JoinOnConditionAlignment.Tabbed:
				searchConditionAlignmentSet.SetRelativeAlignment(indentAnchorToken, AlignmentType.LeftAligned);
				searchConditionAlignmentSet.WithNoOffset();
				searchConditionAlignmentSet.IndentByTab(_options);
				break;
			case JoinOnConditionAlignment.ToInner:
				searchConditionAlignmentSet.SetRelativeAlignment(firstJoinToken, AlignmentType.LeftAligned);
				searchConditionAlignmentSet.WithNoOffset();
				break;
			// Without chopping, the condition lines up under the first table; with chopping, a
			// VALUES or subquery second table sends it to ON instead.
			case JoinOnConditionAlignment.ToJoinTable:
				if (!isChopAlways)
				{
					searchConditionAlignmentSet.SetRelativeAlignment(fragment.FirstTableReference, AlignmentType.LeftAligned);
				}
				else if (IsDerivedTable(fragment))
				{
					searchConditionAlignmentSet.SetRelativeAlignment(onToken, AlignmentType.LeftAligned);
				}
				else
				{
					searchConditionAlignmentSet.SetRelativeAlignment(fragment.SecondTableReference, AlignmentType.LeftAligned);
				}
				break;
			case JoinOnConditionAlignment.ToOnKeyword:
				searchConditionAlignmentSet.SetRelativeAlignment(onToken, AlignmentType.LeftAligned);
				break;
			}
		}

		/// <summary>
		/// True when the second table is an inline (VALUES) or query derived table.
		/// </summary>
		private static bool IsDerivedTable(QualifiedJoin fragment)
		{
			if (!(fragment.SecondTableReference is InlineDerivedTable))
			{
				return fragment.SecondTableReference is QueryDerivedTable;
			}
			return true;
		}

		public void ProvideFor(UnqualifiedJoin fragment)
		{
			FormatJoinTableReference(fragment);
		}

		/// <summary>
		/// Returns without adding rules when the token after the first table is not a join keyword.
		/// </summary>
		private void FormatJoinTableReference(JoinTableReference join)
		{
			TSqlParserToken startOfJoinBeforeTableReference = GetStartOfJoinBeforeTableReference(join);
			TSqlParserToken joinStartToken = join.FirstTableReference.GetNonWhitespaceTokensAfterFragment().FirstNonComment().IfOfType(s_JoinTokenTypes);
			if (joinStartToken == null)
			{
				return;
			}
			if (_options.JoinBreakType == BreakType.ChopAlways)
			{
				_alignments.GetOrCreateAlignmentSet(join).AddBreakRule(BreakType.ChopAlways).BreakOn(joinStartToken);
				_aliasRuleProvider.FormatAliases(join);
			}
			// Both vertical-alignment options must be on; unless join clauses align as part of the
			// list, the second table's first token becomes a point in the parent's "Items"
			// vertical aligner.
			if (_options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
			{
				if (_options.JoinClauseAlignment != ClauseAlignment.AsPartOfList)
				{
					TSqlFragment joinTableParentSpecification = GetJoinTableParentSpecification();
					if (joinTableParentSpecification != null)
					{
						_alignments.GetAlignmentSet(joinTableParentSpecification).GetVerticalAlignerWithName("Items").AddAlignmentPoint(join.SecondTableReference.GetNonWhitespaceTokens().FirstNonComment());
					}
				}
				_alignments.GetOrCreateAlignmentSet(join.SecondTableReference).SetRelativeAlignment(join.FirstTableReference, AlignmentType.LeftAligned);
			}
			// The clause start is the join keywords before this join when it is the right side of
			// another join, otherwise FROM or USING; with neither, no clause alignment is added.
			TSqlParserToken fromOrUsingToken = FindFromOrUsingTokenFromParent(_alignments.FragmentStack);
			TSqlParserToken clauseStartToken = startOfJoinBeforeTableReference ?? fromOrUsingToken;
			if (clauseStartToken == null)
			{
				return;
			}
			// Falls back to the clause start when the first table yields no tokens.
			TSqlParserToken firstTableToken = join.FirstTableReference.GetNonWhitespaceTokens().FirstOrDefault();
			_joinClauseRuleProvider.AlignTo(joinStartToken, clauseStartToken, firstTableToken ?? clauseStartToken);
		}

		/// <summary>
		/// Nearest enclosing query expression, otherwise the nearest UPDATE/DELETE specification,
		/// otherwise null.
		/// </summary>
		private TSqlFragment? GetJoinTableParentSpecification()
		{
			QueryExpression queryExpression = _alignments.FragmentStack.FirstParentOfType<QueryExpression>();
			if (queryExpression == null)
			{
				return _alignments.FragmentStack.FirstParentOfType<UpdateDeleteSpecificationBase>();
			}
			return queryExpression;
		}

		/// <summary>
		/// A FROM clause ancestor is checked before a MERGE one, so FROM wins whenever both exist;
		/// MERGE yields its USING identifier token.
		/// </summary>
		private static TSqlParserToken? FindFromOrUsingTokenFromParent(FragmentStack fragmentStack)
		{
			FromClause fromClause = fragmentStack.FirstParentOfType<FromClause>();
			if (fromClause != null)
			{
				return fromClause.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.From);
			}
			MergeSpecification mergeSpecification = fragmentStack.FirstParentOfType<MergeSpecification>();
			if (mergeSpecification != null)
			{
				return mergeSpecification.GetNonWhitespaceTokens().FirstIdentifierToken("USING");
			}
			return null;
		}

		/// <summary>
		/// Walks back from the fragment: JOIN, then at most two join keywords before it, returning
		/// the earliest found. "LEFT OUTER JOIN t" gives LEFT, "INNER JOIN t" gives INNER, "JOIN t"
		/// gives JOIN, and no JOIN gives null.
		/// </summary>
		internal static TSqlParserToken? GetStartOfJoinBeforeTableReference(TSqlFragment join)
		{
			TSqlParserToken joinToken = join.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Join);
			if (joinToken == null)
			{
				return null;
			}
			TSqlParserToken keywordBeforeJoin = join.GetNonWhitespaceTokensBeforeToken(joinToken).FirstNonComment().IfOfType(s_JoinTokenTypes);
			if (keywordBeforeJoin == null)
			{
				return joinToken;
			}
			TSqlParserToken firstJoinKeyword = join.GetNonWhitespaceTokensBeforeToken(keywordBeforeJoin).FirstNonComment().IfOfType(s_JoinTokenTypes);
			if (firstJoinKeyword == null)
			{
				return keywordBeforeJoin;
			}
			return firstJoinKeyword;
		}
	}
}
