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
    /// Supplies layout rules for FROM, WHERE, HAVING, GROUP BY, ORDER BY, OUTPUT, OUTPUT INTO and
    /// FOR clauses. Each clause is broken and indented relative to the first token of its enclosing
    /// clause specification, which is looked up from the fragment stack.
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
        public CommonClauseRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            // The output list passes no overrides. The FROM, WHERE and GROUP BY/ORDER BY providers
            // differ only in their first-item break type option.
            _outputListRuleProvider = new ListRuleProvider(_alignments, _options, new BreakType?(), new BreakType?(), new bool?(), new bool?());
            _intoColumnsParenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, _options, null, null);
            _fromClauseListRuleProvider = new ListRuleProvider(_alignments, _options, new BreakType?(_options.FromClauseFirstItemBreakType), new BreakType?(), new bool?(), new bool?());
            _whereClauseListRuleProvider = new ListRuleProvider(_alignments, _options, new BreakType?(_options.WhereClauseFirstItemBreakType), new BreakType?(), new bool?(), new bool?());
            _groupByOrderByClauseListRuleProvider = new ListRuleProvider(_alignments, _options, new BreakType?(_options.GroupByOrderByFirstItemBreakType), new BreakType?(), new bool?(), new bool?());
            _aliasRuleProvider = new AliasRuleProvider(_alignments, _options);
        }
        
        public void ProvideFor(FromClause fragment)
        {
            TSqlFragment clauseSpecification = GetClauseSpecification();
            AlignmentSet alignmentSet = _alignments.GetAlignmentSet(clauseSpecification);
            TSqlParserToken arg = clauseSpecification.GetNonWhitespaceTokens().FirstNonComment();
            TSqlParserToken ignore = fragment.GetNonWhitespaceTokens().FirstTokenOfType(new TSqlTokenType[]
            {
                TSqlTokenType.From
            });
            AlignmentSet orCreateAlignmentSet = _alignments.GetOrCreateAlignmentSet(ignore);
            orCreateAlignmentSet.SetRelativeAlignment(arg, _options.ClauseAlignment.AsAlignmentType());
            orCreateAlignmentSet.IndentClause(_options);
            TSqlParserToken arg2 = fragment.TableReferences.GetNonWhitespaceTokens<TableReference>().FirstNonComment();
            alignmentSet.GetBreakerWithName("Clause").BreakOn(ignore);
            // When the table references start with a parenthesis, alias formatting and the forced
            // chop for joins are skipped. Only the alignment point and list alignment below still
            // apply.
            if (!arg2.IsOfType(new TSqlTokenType[]
            {
                TSqlTokenType.LeftParenthesis
            }))
            {
                using (IEnumerator<TableReferenceWithAlias> enumerator = fragment.TableReferences.OfType<TableReferenceWithAlias>().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        TableReferenceWithAlias table = enumerator.Current;
                        this._aliasRuleProvider.FormatAliases(table);
                    }
                }
                // With ChopIfLongOrMultipleItems, any join forces a break before the first table.
                // A FROM with one joined pair is treated as multiple items even though it is a
                // single table reference.
                if (this._options.FromClauseFirstItemBreakType == BreakType.ChopIfLongOrMultipleItems && fragment.TableReferences.OfType<JoinTableReference>().Any<JoinTableReference>())
                {
                    this._alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(BreakType.ChopAlways, null, 0).BreakOn(arg2);
                }
            }
            VerticallyLinkedTokensRule verticallyLinkedTokensRule;
            // When both vertical-alignment options are on, FROM items share the statement-level
            // "Items" aligner so they line up with the other clauses. Otherwise an aligner scoped
            // to this FROM clause is used.
            if (_options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
            {
                verticallyLinkedTokensRule = alignmentSet.GetVerticalAlignerWithName("Items");
            }
            else
            {
                verticallyLinkedTokensRule = _alignments.GetOrCreateAlignmentSet(fragment).AddVerticallyLinkedTokens("Items", true, false);
            }
            verticallyLinkedTokensRule.AddAlignmentPoint(arg2);
            _fromClauseListRuleProvider.AlignTo(fragment.TableReferences, arg, true);
            AlignAssignments(fragment);
        }

        private bool IsQueryASubclause(TSqlFragment parent)
        {
            SelectInsertSource source = _alignments.FragmentStack.FirstParentOfType<SelectInsertSource>();
            // Without a SelectInsertSource parent, source?.Select is null, so a non-null parent is
            // never treated as a subclause.
            return parent == source?.Select;
        }

        /// <summary>
        /// Returns the first fragment on the stack of one of these kinds. Each clause is laid out
        /// relative to that fragment.
        /// </summary>
        private TSqlFragment GetClauseSpecification()
        {
            return _alignments.FragmentStack.FirstOfType(new Type[]
            {
                typeof(OverClause),
                typeof(WithinGroupClause),
                typeof(QueryExpression),
                typeof(DataModificationSpecification)
            });
        }

        private void AlignAssignments(FromClause fromClause)
        {
            // Join comparison operators are collected only when comparison-operator alignment is
            // enabled. All joins in one FROM share a single aligner.
            if (_options.VerticallyAlignComparisonOperators)
            {
                VerticallyLinkedTokensRule verticallyLinkedTokensRule = _alignments.GetOrCreateAlignmentSet(fromClause).AddVerticallyLinkedTokens(null, false, false);
                foreach (QualifiedJoin qualifiedJoin in fromClause.TableReferences.OfType<QualifiedJoin>())
                {
                    ExtractJoinOperatorTokens(qualifiedJoin, verticallyLinkedTokensRule);
                }
            }
        }

        private static void ExtractJoinOperatorTokens(QualifiedJoin join, VerticallyLinkedTokensRule assignmentsList)
        {
            QualifiedJoin join2;
            // Chained joins nest on the left, so recursing into FirstTableReference first adds the
            // ON operators of earlier joins before later ones. With A JOIN B ON x=y JOIN C ON z=w,
            // the '=' of x=y is added before the one of z=w.
            if ((join2 = (join.FirstTableReference as QualifiedJoin)) != null)
            {
                CommonClauseRuleProvider.ExtractJoinOperatorTokens(join2, assignmentsList);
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

        private void AlignBooleanClause(TSqlFragment clause, BooleanExpression searchCondition)
        {
            TSqlFragment fragment = GetClauseSpecification();
            TSqlParserToken arg = fragment.GetNonWhitespaceTokens().FirstNonComment();
            AlignmentSet alignmentSet = _alignments.GetAlignmentSet(fragment);
            TSqlParserToken arg2 = clause.GetNonWhitespaceTokens().FirstNonComment();
            alignmentSet.GetBreakerWithName("Clause").BreakOn(arg2);
            AlignmentSet orCreateAlignmentSet = _alignments.GetOrCreateAlignmentSet(arg2);
            orCreateAlignmentSet.SetRelativeAlignment(arg, _options.ClauseAlignment.AsAlignmentType());
            orCreateAlignmentSet.IndentClause(_options);
            // An extra indent level is added unless the statement is the SELECT of a
            // SelectInsertSource. So a WHERE in a plain query gets two IndentClause calls, and one
            // under INSERT ... SELECT gets one.
            if (!IsQueryASubclause(fragment))
            {
                orCreateAlignmentSet.IndentClause(_options);
            }
            // A WHERE or HAVING without a condition still gets its keyword break and indent, but
            // no item rules.
            if (searchCondition != null)
            {
                TSqlParserToken key = searchCondition.GetNonWhitespaceTokens().FirstNonComment();
                // Zero whitespace is set on the first token of the condition.
                _alignments.GetOrCreateAlignmentSet(key).SetWhitespace(0, false, false, true);
                bool flag = ShouldTreatSearchConditionAsMultipleItems(searchCondition);
                // An IN, AND/OR, BETWEEN or EXISTS condition counts as two items rather than one.
                // This can make the first-item break rule trigger where a single comparison would
                // stay on the WHERE line.
                int value = flag ? 2 : 1;
                _alignments.GetOrCreateAlignmentSet(clause).AddBreakRule(_options.WhereClauseFirstItemBreakType, null, value).BreakOn(key);
                VerticallyLinkedTokensRule verticallyLinkedTokensRule = alignmentSet.GetVerticalAlignerWithName("Items");
                // The condition's first token joins the shared "Items" column only when both
                // clause-item and list-item alignment are enabled.
                if (_options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
                {
                    verticallyLinkedTokensRule.AddAlignmentPoint(key);
                }
                _whereClauseListRuleProvider.AlignTo(searchCondition.ToList(), arg, true);
                BooleanTernaryExpression booleanTernaryExpression;
                // For BETWEEN, the BETWEEN keyword is positioned relative to the statement like a
                // clause keyword. The same subclause rule decides its extra indent.
                if ((booleanTernaryExpression = (searchCondition as BooleanTernaryExpression)) != null)
                {
                    TSqlParserToken key2 = booleanTernaryExpression.GetNonWhitespaceTokens().FirstTokenOfType(new TSqlTokenType[]
                    {
                        TSqlTokenType.Between
                    });
                    AlignmentSet orCreateAlignmentSet2 = _alignments.GetOrCreateAlignmentSet(key2);
                    orCreateAlignmentSet2.SetRelativeAlignment(arg, _options.ClauseAlignment.AsAlignmentType());
                    if (!IsQueryASubclause(fragment))
                    {
                        orCreateAlignmentSet2.IndentClause(_options);
                    }
                    // When breaking before BETWEEN is preferred, the start of the second
                    // expression also joins the "Items" column.
                    if (_options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems && _options.PreferBreakBeforeBetweenKeyword)
                    {
                        verticallyLinkedTokensRule.AddAlignmentPoint(booleanTernaryExpression.SecondExpression.GetNonWhitespaceTokens().FirstNonComment());
                        return;
                    }
                }
                else if (searchCondition is BooleanBinaryExpression && _options.BooleanOperatorBreakType != BreakType.SimpleWrap)
                {
                    // Operator tokens are sorted into token order so that alignment points are
                    // added in source order, whatever order GetOperatorTokens returns them in.
                    List<TSqlParserToken> array = searchCondition.GetOperatorTokens().OrderBy(token => token, new TokenComparer()).ToList();
                    if (array.Any<TSqlParserToken>())
                    {
                        VerticallyLinkedTokensRule verticallyLinkedTokensRule2 = _alignments.GetOrCreateAlignmentSet(array.AsTokenRange()).AddVerticallyLinkedTokens(null, false, false);
                        // The aligner is created whenever operators exist, but points are added
                        // only when comparison-operator alignment is enabled.
                        foreach (TSqlParserToken alignmentToken in array)
                        {
                            if (_options.VerticallyAlignComparisonOperators)
                            {
                                verticallyLinkedTokensRule2.AddAlignmentPoint(alignmentToken);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the condition types counted as more than one item for the first-item break rule.
        /// </summary>
        private static bool ShouldTreatSearchConditionAsMultipleItems(BooleanExpression searchCondition)
        {
            return searchCondition is InPredicate || searchCondition is BooleanBinaryExpression || searchCondition is BooleanTernaryExpression || searchCondition is ExistsPredicate;
        }

        public void ProvideFor(GroupByClause fragment)
        {
            TSqlParserToken firstToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(new TSqlTokenType[]
            {
                TSqlTokenType.Group
            });
            AlignGroupByOrderBy<GroupingSpecification>(fragment, firstToken, fragment.GroupingSpecifications);
        }

        public void ProvideFor(OrderByClause fragment)
        {
            TSqlParserToken firstToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(new TSqlTokenType[]
            {
                TSqlTokenType.Order
            });
            AlignGroupByOrderBy<ExpressionWithSortOrder>(fragment, firstToken, fragment.OrderByElements);
        }

        private void AlignGroupByOrderBy<TFragmentType>(TSqlFragment clause, TSqlParserToken firstToken, IList<TFragmentType> elements) where TFragmentType : TSqlFragment
        {
            TSqlFragment clauseSpecification = GetClauseSpecification();
            TSqlParserToken tSqlParserToken;
            // Inside OVER or WITHIN GROUP, the items are aligned to the first token after the
            // opening parenthesis. No clause break or first-token indent is applied there, so the
            // clause stays inside the parentheses.
            if (clauseSpecification is OverClause || clauseSpecification is WithinGroupClause)
            {
                tSqlParserToken = clauseSpecification.GetNonWhitespaceTokensAfterToken(clauseSpecification.ContainingParentheses().Start, false).FirstNonComment();
                _groupByOrderByClauseListRuleProvider.AlignTo(elements, tSqlParserToken, true);
                return;
            }
            tSqlParserToken = clauseSpecification.GetNonWhitespaceTokens().FirstNonComment();
            _groupByOrderByClauseListRuleProvider.AlignTo(elements, tSqlParserToken, true);
            AlignmentSet alignmentSet = _alignments.GetAlignmentSet(clauseSpecification);
            alignmentSet.GetBreakerWithName("Clause").BreakOn(firstToken);
            this.AlignFirstToken(clauseSpecification, firstToken, tSqlParserToken);
            // GROUP BY and ORDER BY items join the shared "Items" column only when clauses are
            // left-aligned and both vertical options are on.
            if (_options.ClauseAlignment.IsLeftAligned() && _options.VerticallyAlignClauseItems && _options.VerticallyAlignListItems)
            {
                alignmentSet.GetVerticalAlignerWithName("Items").AddAlignmentPoint(elements.GetNonWhitespaceTokens<TFragmentType>().FirstNonComment());
            }
        }

        private void AlignFirstToken(TSqlFragment parent, TSqlParserToken firstToken, TSqlParserToken alignmentToken)
        {
            bool flag = IsQueryASubclause(parent);
            AlignmentSet orCreateAlignmentSet = _alignments.GetOrCreateAlignmentSet(firstToken);
            orCreateAlignmentSet.SetRelativeAlignment(alignmentToken, _options.ClauseAlignment.AsAlignmentType());
            orCreateAlignmentSet.IndentClause(_options);
            if (!flag)
            {
                orCreateAlignmentSet.IndentClause(_options);
            }
            // Right alignment to the statement needs a third indent level, but again only outside
            // a SelectInsertSource SELECT. A left-aligned top-level clause gets 2 calls and a
            // right-aligned one gets 3.
            if (_options.ClauseAlignment == ClauseAlignment.RightAlignedToStatement && !flag)
            {
                orCreateAlignmentSet.IndentClause(_options);
            }
        }

        public void ProvideFor(OutputClause fragment)
        {
            TSqlFragment clauseSpecification = GetClauseSpecification();
            TSqlParserToken arg = clauseSpecification.GetNonWhitespaceTokens().FirstNonComment();
            TSqlParserToken token = fragment.GetNonWhitespaceTokens().FirstIdentifierToken(new string[]
            {
                "OUTPUT"
            });
            _alignments.GetAlignmentSet(clauseSpecification).GetBreakerWithName("Clause").BreakOn(token);
            _outputListRuleProvider.AlignTo(fragment.SelectColumns, arg, true);
        }

        public void ProvideFor(OutputIntoClause fragment)
        {
            TSqlFragment clauseSpecification = GetClauseSpecification();
            TSqlParserToken token = fragment.GetNonWhitespaceTokens().FirstIdentifierToken(new string[]
            {
                "OUTPUT"
            });
            // INTO is taken only if it is the last non-comment token before the target table.
            // Otherwise IfOfType yields no token.
            TSqlParserToken token2 = fragment.IntoTable.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(new TSqlTokenType[]
            {
                TSqlTokenType.Into
            });
            BreakRule breakerWithName = _alignments.GetAlignmentSet(clauseSpecification).GetBreakerWithName("Clause");
            breakerWithName.BreakOn(token);
            breakerWithName.BreakOn(token2);
            // The first output column gets a break rule using the general first-list-item option,
            // with an item count of 0.
            _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(_options.FirstListItemBreakType, null, 0).BreakOn(fragment.SelectColumns.GetNonWhitespaceTokens<SelectElement>().FirstNonComment());
            // OUTPUT INTO columns are aligned to the OUTPUT keyword, not to the statement's first
            // token as in a plain OUTPUT clause.
            _outputListRuleProvider.AlignTo(fragment.SelectColumns, token, true);
            // The parenthesised INTO column list is aligned only when columns are given.
            if (fragment.IntoTableColumns.Any<ColumnReferenceExpression>())
            {
                _intoColumnsParenthesisedListRuleProvider.AlignListTo(fragment.IntoTableColumns, token);
            }
        }

        public void ProvideFor(ForClause fragment)
        {
            TSqlFragment clauseSpecification = GetClauseSpecification();
            // The FOR keyword may not be among the ForClause's own tokens. If it is not the first
            // one there, it is searched for in the tokens before the fragment.
            TSqlParserToken key = fragment.GetNonWhitespaceTokens().FirstNonComment().IfOfType(new TSqlTokenType[]
            {
                TSqlTokenType.For
            }) ?? fragment.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(new TSqlTokenType[]
            {
                TSqlTokenType.For
            });
            _alignments.GetAlignmentSet(clauseSpecification).GetBreakerWithName("Clause").BreakOn(key);
        }

        public void ProvideFor(ExpressionWithSortOrder fragment)
        {
            // Only an explicit ASC or DESC gets a space before it. The search runs backwards so it
            // finds the trailing keyword rather than a token inside the expression.
            if (fragment.SortOrder != SortOrder.NotSpecified)
            {
                TSqlParserToken token = fragment.GetNonWhitespaceTokensReversed().FirstTokenOfType(new TSqlTokenType[]
                {
                    TSqlTokenType.Asc,
                    TSqlTokenType.Desc
                });
                _alignments.GetOrCreateAlignmentSet(token).SetWhitespace(new BeforeAndAfter(true, false));
            }
        }

        private readonly AliasRuleProvider _aliasRuleProvider;

        private readonly AlignmentSets _alignments;

        private readonly ListRuleProvider _fromClauseListRuleProvider;

        private readonly ListRuleProvider _groupByOrderByClauseListRuleProvider;

        private readonly ParenthesisedListRuleProvider _intoColumnsParenthesisedListRuleProvider;

        private readonly LayoutOptions _options;

        private readonly ListRuleProvider _outputListRuleProvider;

        private readonly ListRuleProvider _whereClauseListRuleProvider;
    }
}
