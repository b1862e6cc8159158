/*
 * Lays out SQL clauses (FROM, WHERE, HAVING, GROUP BY, ORDER BY, OUTPUT, OUTPUT INTO, FOR) and
 * sort-order keywords by attaching breakers, relative alignments, indents, whitespace and vertical
 * aligners to alignment sets keyed by tokens or fragments. Most ProvideFor overloads first find
 * the enclosing clause specification on the fragment stack, break on their own keyword through
 * that specification's "Clause" breaker, and pass their item list to a ListRuleProvider configured
 * for that clause. The specification's set, its "Clause" breaker and its "Items" aligner are read
 * with GetAlignmentSet and the Get...WithName calls, whereas per-token sets are made with
 * GetOrCreateAlignmentSet. All methods share the one AlignmentSets store and LayoutOptions passed
 * to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Helpers.Comparers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    /// <summary>
    /// One provider handles several clause types, so every overload shares the same helpers and the
    /// same per-clause list providers.
    /// </summary>
    internal class CommonClauseRuleProvider : 
        IRuleProvider<FromClause>, 
        IRuleProvider<WhereClause>, 
        IRuleProvider<HavingClause>, 
        IRuleProvider<GroupByClause>, 
        IRuleProvider<OrderByClause>, 
        IRuleProvider<ExpressionWithSortOrder>, 
        IRuleProvider<OutputClause>, 
        IRuleProvider<OutputIntoClause>, 
        IRuleProvider<ForClause>
    {
        /// <summary>
        /// The list providers differ only in the first-item break type read from the options; the
        /// OUTPUT list provider is built without one.
        /// </summary>
        public CommonClauseRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _outputListRuleProvider = new ListRuleProvider(_alignments, _options);
            _intoColumnsParenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options);
            _fromClauseListRuleProvider = new ListRuleProvider(_alignments, _options, _options.FromClauseFirstItemBreakType);
            _whereClauseListRuleProvider = new ListRuleProvider(_alignments, _options, _options.WhereClauseFirstItemBreakType);
            _groupByOrderByClauseListRuleProvider = new ListRuleProvider(_alignments, _options, _options.GroupByOrderByFirstItemBreakType);
            _aliasRuleProvider = new AliasRuleProvider(_alignments, _options);
        }
        
        public void ProvideFor(FromClause fragment)
        {
            // The clause specification is the statement or window-like construct this FROM belongs
            // to; its first token is the anchor every clause keyword aligns against.
            TSqlFragment clauseSpecification = GetClauseSpecification();
            AlignmentSet alignmentSet = _alignments.GetAlignmentSet(clauseSpecification);
            TSqlParserToken firstSpecificationToken = clauseSpecification.GetNonWhitespaceTokens().FirstNonComment();
            TSqlParserToken fromToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.From);
            AlignmentSet fromAlignmentSet = _alignments.GetOrCreateAlignmentSet(fromToken);
            // FROM is placed relative to the specification's first token using the configured
            // clause alignment, then indented once.
            fromAlignmentSet.SetRelativeAlignment(firstSpecificationToken, _options.ClauseAlignment.AsAlignmentType());
            fromAlignmentSet.IndentClause(_options);
            TSqlParserToken firstTableToken = fragment.TableReferences.GetNonWhitespaceTokens().FirstNonComment();
            alignmentSet.GetBreakerWithName("Clause").BreakOn(fromToken);
            // When the table list opens with a parenthesis, alias formatting and the forced chop
            // for joins are both skipped.
            if (!firstTableToken.IsOfType(TSqlTokenType.LeftParenthesis))
            {
                foreach (TableReferenceWithAlias table in fragment.TableReferences.OfType<TableReferenceWithAlias>())
                {
                    _aliasRuleProvider.FormatAliases(table);
                }
                // A join is treated as "multiple items" here: with ChopIfLongOrMultipleItems,
                // "FROM a JOIN b ON a.x = b.x" gets a ChopAlways rule, so the first table goes
                // onto its own line even though TableReferences holds a single join.
                if (_options.FromClauseFirstItemBreakType == BreakType.ChopIfLongOrMultipleItems && fragment.TableReferences.OfType<JoinTableReference>().Any())
                {
                    _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(BreakType.ChopAlways, null, 0).BreakOn(firstTableToken);
                }
            }
            VerticallyLinkedTokensRule verticallyLinkedTokensRule;
            // With both vertical options on, the first table joins the specification's shared
            // "Items" aligner so FROM items line up with the select list. Otherwise an aligner
            // local to this FROM fragment is created instead.
            if (_options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
            {
                verticallyLinkedTokensRule = alignmentSet.GetVerticalAlignerWithName("Items");
            }
            else
            {
                verticallyLinkedTokensRule = _alignments.GetOrCreateAlignmentSet(fragment).AddVerticallyLinkedTokens("Items", true, false);
            }
            verticallyLinkedTokensRule.AddAlignmentPoint(firstTableToken);
            _fromClauseListRuleProvider.AlignTo(fragment.TableReferences, firstSpecificationToken, true);
            AlignAssignments(fragment);
        }

        /// <summary>
        /// True only when parent is the Select of the nearest enclosing SelectInsertSource, as in
        /// INSERT ... SELECT. With no such source, parent is compared with null and the result is
        /// false.
        /// </summary>
        private bool IsQueryASubclause(TSqlFragment parent)
        {
            SelectInsertSource source = _alignments.FragmentStack.FirstParentOfType<SelectInsertSource>();
            return parent == source?.Select;
        }

        private TSqlFragment GetClauseSpecification()
        {
            // Returns the first fragment on the stack of any of these four types. Window clauses
            // are included, so ORDER BY inside OVER (...) resolves to the OverClause rather than
            // the outer query.
            return _alignments.FragmentStack.FirstOfType(new Type[]
            {
                typeof(OverClause),
                typeof(WithinGroupClause),
                typeof(QueryExpression),
                typeof(DataModificationSpecification)
            });
        }

        /// <summary>
        /// All ON conditions of the FROM clause share a single aligner, so their comparison
        /// operators line up across joins; nothing is added unless
        /// VerticallyAlignComparisonOperators is set.
        /// </summary>
        private void AlignAssignments(FromClause fromClause)
        {
            if (_options.VerticallyAlignComparisonOperators)
            {
                VerticallyLinkedTokensRule verticallyLinkedTokensRule = _alignments.GetOrCreateAlignmentSet(fromClause).AddVerticallyLinkedTokens(null, false, false);
                foreach (QualifiedJoin qualifiedJoin in fromClause.TableReferences.OfType<QualifiedJoin>())
                {
                    ExtractJoinOperatorTokens(qualifiedJoin, verticallyLinkedTokensRule);
                }
            }
        }

        /// <summary>
        /// Joins nest left-deep through FirstTableReference, so recursing first adds earlier ON
        /// operators before this join's. For "a JOIN b ON x = y JOIN c ON p = q", the outer join
        /// recurses into the inner one, adding the first "=" and then the second, in source order.
        /// </summary>
        private static void ExtractJoinOperatorTokens(QualifiedJoin join, VerticallyLinkedTokensRule assignmentsList)
        {
            if (join.FirstTableReference is QualifiedJoin firstJoin)
            {
                ExtractJoinOperatorTokens(firstJoin, assignmentsList);
            }
            foreach (TSqlParserToken alignmentToken in join.SearchCondition.GetOperatorTokens())
            {
                assignmentsList.AddAlignmentPoint(alignmentToken);
            }
        }

        public void ProvideFor(WhereClause fragment)
        {
            AlignBooleanClause(fragment, fragment.SearchCondition);
        }

        public void ProvideFor(HavingClause fragment)
        {
            AlignBooleanClause(fragment, fragment.SearchCondition);
        }

        /// <summary>
        /// Shared by WHERE and HAVING: breaks on the clause keyword, positions and indents it, then
        /// lays out the search condition as a list aligned to the specification's first token.
        /// </summary>
        private void AlignBooleanClause(TSqlFragment clause, BooleanExpression searchCondition)
        {
            TSqlFragment fragment = GetClauseSpecification();
            TSqlParserToken firstSpecificationToken = fragment.GetNonWhitespaceTokens().FirstNonComment();
            AlignmentSet alignmentSet = _alignments.GetAlignmentSet(fragment);
            TSqlParserToken clauseToken = clause.GetNonWhitespaceTokens().FirstNonComment();
            alignmentSet.GetBreakerWithName("Clause").BreakOn(clauseToken);
            AlignmentSet clauseAlignmentSet = _alignments.GetOrCreateAlignmentSet(clauseToken);
            clauseAlignmentSet.SetRelativeAlignment(firstSpecificationToken, _options.ClauseAlignment.AsAlignmentType());
            clauseAlignmentSet.IndentClause(_options);
            // A top-level query's clause keyword gets a second indent; a query that is the SELECT
            // of an INSERT ... SELECT keeps only one.
            if (!IsQueryASubclause(fragment))
            {
                clauseAlignmentSet.IndentClause(_options);
            }
            // A clause without a search condition gets only the keyword break, alignment and
            // indent above.
            if (searchCondition != null)
            {
                TSqlParserToken firstConditionToken = searchCondition.GetNonWhitespaceTokens().FirstNonComment();
                _alignments.GetOrCreateAlignmentSet(firstConditionToken).SetWhitespace(0, false, false, true);
                bool isMultipleItems = ShouldTreatSearchConditionAsMultipleItems(searchCondition);
                // The item count chosen here feeds the break rule: "WHERE a = 1" gives 1, while
                // "WHERE a = 1 AND b = 2" or "WHERE a IN (1, 2)" gives 2, so the multiple-item
                // break behaviour can apply.
                int itemCount = isMultipleItems ? 2 : 1;
                _alignments.GetOrCreateAlignmentSet(clause).AddBreakRule(_options.WhereClauseFirstItemBreakType, null, itemCount).BreakOn(firstConditionToken);
                VerticallyLinkedTokensRule verticallyLinkedTokensRule = alignmentSet.GetVerticalAlignerWithName("Items");
                // The first condition token joins the "Items" aligner only when both vertical
                // options are on; the aligner is still fetched either way.
                if (_options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
                {
                    verticallyLinkedTokensRule.AddAlignmentPoint(firstConditionToken);
                }
                _whereClauseListRuleProvider.AlignTo(searchCondition.ToList(), firstSpecificationToken, true);
                // For BETWEEN, the BETWEEN keyword is aligned to the specification like a clause
                // keyword and indented outside INSERT ... SELECT. With
                // PreferBreakBeforeBetweenKeyword and both vertical options, the lower bound's
                // first token also joins the "Items" aligner.
                if (searchCondition is BooleanTernaryExpression booleanTernaryExpression)
                {
                    TSqlParserToken betweenToken = booleanTernaryExpression.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Between);
                    AlignmentSet betweenAlignmentSet = _alignments.GetOrCreateAlignmentSet(betweenToken);
                    betweenAlignmentSet.SetRelativeAlignment(firstSpecificationToken, _options.ClauseAlignment.AsAlignmentType());
                    if (!IsQueryASubclause(fragment))
                    {
                        betweenAlignmentSet.IndentClause(_options);
                    }
                    if (_options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems && _options.PreferBreakBeforeBetweenKeyword)
                    {
                        verticallyLinkedTokensRule.AddAlignmentPoint(booleanTernaryExpression.SecondExpression.GetNonWhitespaceTokens().FirstNonComment());
                        return;
                    }
                }
                else if (searchCondition is BooleanBinaryExpression && _options.BooleanOperatorBreakType != BreakType.SimpleWrap)
                {
                    // The operator tokens are sorted with TokenComparer before the range they span
                    // keys a new aligner; points are added in that sorted order.
                    List<TSqlParserToken> operatorTokens = searchCondition.GetOperatorTokens().OrderBy(token => token, new TokenComparer()).ToList();
                    if (operatorTokens.Any())
                    {
                        VerticallyLinkedTokensRule operatorAligner = _alignments.GetOrCreateAlignmentSet(operatorTokens.AsTokenRange()).AddVerticallyLinkedTokens(null, false, false);
                        foreach (TSqlParserToken alignmentToken in operatorTokens)
                        {
                            // The aligner is created whenever operator tokens exist, but it
                            // receives points only when VerticallyAlignComparisonOperators is set.
                            if (_options.VerticallyAlignComparisonOperators)
                            {
                                operatorAligner.AddAlignmentPoint(alignmentToken);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IN, EXISTS, BETWEEN and boolean binary expressions count as multiple items; any other
        /// predicate, such as a single comparison, counts as one.
        /// </summary>
        private static bool ShouldTreatSearchConditionAsMultipleItems(BooleanExpression searchCondition)
        {
            return searchCondition is InPredicate || searchCondition is BooleanBinaryExpression || searchCondition is BooleanTernaryExpression || searchCondition is ExistsPredicate;
        }

        public void ProvideFor(GroupByClause fragment)
        {
            TSqlParserToken firstToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Group);
            AlignGroupByOrderBy(fragment, firstToken, fragment.GroupingSpecifications);
        }

        public void ProvideFor(OrderByClause fragment)
        {
            TSqlParserToken firstToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Order);
            AlignGroupByOrderBy(fragment, firstToken, fragment.OrderByElements);
        }

        /// <summary>
        /// GROUP BY and ORDER BY share this path; TFragmentType lets grouping specifications and
        /// sort elements go to the same list provider.
        /// </summary>
        private void AlignGroupByOrderBy<TFragmentType>(TSqlFragment clause, TSqlParserToken firstToken, IList<TFragmentType> elements) where TFragmentType : TSqlFragment
        {
            TSqlFragment clauseSpecification = GetClauseSpecification();
            TSqlParserToken alignmentToken;
            // Inside OVER (...) or WITHIN GROUP (...), items align to the first token after the
            // opening parenthesis. The method then returns without a clause break, so the keyword
            // stays inline.
            if (clauseSpecification is OverClause || clauseSpecification is WithinGroupClause)
            {
                alignmentToken = clauseSpecification.GetNonWhitespaceTokensAfterToken(clauseSpecification.ContainingParentheses().Start, false).FirstNonComment();
                _groupByOrderByClauseListRuleProvider.AlignTo(elements, alignmentToken, true);
                return;
            }
            alignmentToken = clauseSpecification.GetNonWhitespaceTokens().FirstNonComment();
            _groupByOrderByClauseListRuleProvider.AlignTo(elements, alignmentToken, true);
            AlignmentSet alignmentSet = _alignments.GetAlignmentSet(clauseSpecification);
            alignmentSet.GetBreakerWithName("Clause").BreakOn(firstToken);
            AlignFirstToken(clauseSpecification, firstToken, alignmentToken);
            // Items join the shared "Items" aligner only with left-aligned clauses and both
            // vertical options on.
            if (_options.ClauseAlignment.IsLeftAligned() && _options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
            {
                alignmentSet.GetVerticalAlignerWithName("Items").AddAlignmentPoint(elements.GetNonWhitespaceTokens().FirstNonComment());
            }
        }

        /// <summary>
        /// Indent count depends on context. Every case gets one IndentClause. A query that is not
        /// the SELECT of an INSERT ... SELECT gets a second one, and with RightAlignedToStatement a
        /// third; such a SELECT keeps one.
        /// </summary>
        private void AlignFirstToken(TSqlFragment parent, TSqlParserToken firstToken, TSqlParserToken alignmentToken)
        {
            bool isSubclause = IsQueryASubclause(parent);
            AlignmentSet firstTokenAlignmentSet = _alignments.GetOrCreateAlignmentSet(firstToken);
            firstTokenAlignmentSet.SetRelativeAlignment(alignmentToken, _options.ClauseAlignment.AsAlignmentType());
            firstTokenAlignmentSet.IndentClause(_options);
            if (!isSubclause)
            {
                firstTokenAlignmentSet.IndentClause(_options);
            }
            if (_options.ClauseAlignment == ClauseAlignment.RightAlignedToStatement && !isSubclause)
            {
                firstTokenAlignmentSet.IndentClause(_options);
            }
        }

        public void ProvideFor(OutputClause fragment)
        {
            TSqlFragment clauseSpecification = GetClauseSpecification();
            TSqlParserToken firstSpecificationToken = clauseSpecification.GetNonWhitespaceTokens().FirstNonComment();
            // OUTPUT is located as an identifier token named "OUTPUT" rather than by a token type.
            TSqlParserToken outputToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("OUTPUT");
            // OUTPUT's column list aligns to the specification's first token, unlike OUTPUT INTO,
            // which aligns to the OUTPUT keyword.
            _alignments.GetAlignmentSet(clauseSpecification).GetBreakerWithName("Clause").BreakOn(outputToken);
            _outputListRuleProvider.AlignTo(fragment.SelectColumns, firstSpecificationToken, true);
        }

        public void ProvideFor(OutputIntoClause fragment)
        {
            TSqlFragment clauseSpecification = GetClauseSpecification();
            TSqlParserToken outputToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("OUTPUT");
            // INTO is taken as the token just before the target table, only when that token is of
            // type Into.
            TSqlParserToken intoToken = fragment.IntoTable.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Into);
            BreakRule clauseBreaker = _alignments.GetAlignmentSet(clauseSpecification).GetBreakerWithName("Clause");
            clauseBreaker.BreakOn(outputToken);
            clauseBreaker.BreakOn(intoToken);
            // The first output column gets its own break rule using FirstListItemBreakType with an
            // item count of zero.
            _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(_options.FirstListItemBreakType, null, 0).BreakOn(fragment.SelectColumns.GetNonWhitespaceTokens().FirstNonComment());
            _outputListRuleProvider.AlignTo(fragment.SelectColumns, outputToken, true);
            // The parenthesised column list after the INTO target is laid out only when columns
            // are listed.
            if (fragment.IntoTableColumns.Any())
            {
                _intoColumnsParenthesisedListRuleProvider.AlignListTo(fragment.IntoTableColumns, outputToken);
            }
        }

        public void ProvideFor(ForClause fragment)
        {
            TSqlFragment clauseSpecification = GetClauseSpecification();
            // FOR may be the fragment's first token or may sit just before the fragment, so the
            // tokens before the fragment are searched when the first token is not FOR.
            TSqlParserToken forToken = fragment.GetNonWhitespaceTokens().FirstNonComment().IfOfType(TSqlTokenType.For) ?? fragment.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.For);
            // Only the clause break is set for FOR; its options are left to other providers.
            _alignments.GetAlignmentSet(clauseSpecification).GetBreakerWithName("Clause").BreakOn(forToken);
        }

        public void ProvideFor(ExpressionWithSortOrder fragment)
        {
            // Only explicit ASC or DESC gets a whitespace rule; with NotSpecified, nothing is
            // done.
            if (fragment.SortOrder != SortOrder.NotSpecified)
            {
                // Scanning the tokens in reverse finds the last ASC or DESC, the one that follows
                // the sorted expression.
                TSqlParserToken sortOrderToken = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(TSqlTokenType.Asc, TSqlTokenType.Desc);
                _alignments.GetOrCreateAlignmentSet(sortOrderToken).SetWhitespace(new BeforeAndAfter(true, false));
            }
        }

        /// <summary>
        /// Used only by FROM, and only when the table list does not open with a parenthesis.
        /// </summary>
        private readonly AliasRuleProvider _aliasRuleProvider;

        /// <summary>
        /// Shared store of every alignment set this provider reads or creates, including the
        /// fragment stack used to find the enclosing specification.
        /// </summary>
        private readonly AlignmentSets _alignments;

        /// <summary>
        /// Configured with FromClauseFirstItemBreakType.
        /// </summary>
        private readonly ListRuleProvider _fromClauseListRuleProvider;

        /// <summary>
        /// Serves both GROUP BY and ORDER BY, with GroupByOrderByFirstItemBreakType.
        /// </summary>
        private readonly ListRuleProvider _groupByOrderByClauseListRuleProvider;

        /// <summary>
        /// Lays out the column list after an OUTPUT INTO target.
        /// </summary>
        private readonly ParenthesisedListRuleProvider _intoColumnsParenthesisedListRuleProvider;

        private readonly LayoutOptions _options;

        /// <summary>
        /// Shared by OUTPUT and OUTPUT INTO column lists.
        /// </summary>
        private readonly ListRuleProvider _outputListRuleProvider;

        /// <summary>
        /// Shared by WHERE and HAVING, with WhereClauseFirstItemBreakType.
        /// </summary>
        private readonly ListRuleProvider _whereClauseListRuleProvider;
    }
}
