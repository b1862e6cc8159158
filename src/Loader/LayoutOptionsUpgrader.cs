/*
 * Migrates a LayoutOptions in place from the OptionsVersion it was saved with up to version 12.
 * Each block handles one version step and runs only when the stored version is below its
 * threshold, so an old file passes through every later step in order. Later steps read values that
 * earlier steps set. Step 5 reads the indent flag set in step 2, step 8 reads the join break type
 * changed in step 7, and step 11 reads parenthesis options adjusted by steps 3 to 5 and 9. The
 * version is stamped only at the end.
 */
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;

namespace Format.Engine.Loader
{
    public class LayoutOptionsUpgrader
    {
        /// <summary>
        /// Mutates its argument, and a null argument throws on the first property read. For
        /// example, a version 3 file skips the first three blocks and runs the steps for versions 4
        /// through 12.
        /// </summary>
        public void DoUpgrade(LayoutOptions layoutOptions)
        {
            if (layoutOptions.OptionsVersion < 1)
            {
                // An EndOfLine comma alignment is mapped to ToList; any other alignment is kept,
                // and the separate PlaceCommasBeforeListItems flag is set instead.
                if (layoutOptions.CommaAlignment == CommaAlignment.EndOfLine)
                {
                    layoutOptions.CommaAlignment = CommaAlignment.ToList;
                }
                else
                {
                    layoutOptions.PlaceCommasBeforeListItems = true;
                }
            }
            if (layoutOptions.OptionsVersion < 2)
            {
                // For both general and CTE expressions, the two tabbed alignments now also switch
                // on a separate indent flag; the alignment values themselves are left unchanged.
                if (layoutOptions.ParenthesisedExpressionAlignment ==
                    ParenthesisedExpressionAlignment.TabbedFromOpeningBracket ||
                    layoutOptions.ParenthesisedExpressionAlignment == ParenthesisedExpressionAlignment.Tabbed)
                {
                    layoutOptions.IndentParenthesisedExpression = true;
                }
                if (layoutOptions.CteContentsParenthesisedExpressionAlignment ==
                    ParenthesisedExpressionAlignment.TabbedFromOpeningBracket ||
                    layoutOptions.CteContentsParenthesisedExpressionAlignment ==
                    ParenthesisedExpressionAlignment.Tabbed)
                {
                    layoutOptions.IndentCteContents = true;
                }
            }
            if (layoutOptions.OptionsVersion < 3)
            {
                // Mirrors the comma step: EndOfLine becomes ToClause, while any other alignment is
                // kept and gains PlaceClosingParenthesisOnNewLine.
                if (layoutOptions.ClosingParenthesisAlignment == ClosingParenthesisAlignment.EndOfLine)
                {
                    layoutOptions.ClosingParenthesisAlignment = ClosingParenthesisAlignment.ToClause;
                }
                else
                {
                    layoutOptions.PlaceClosingParenthesisOnNewLine = true;
                }
            }
            if (layoutOptions.OptionsVersion < 4)
            {
                // For each of the four opening-parenthesis settings, any break type other than
                // Never collapses to ChopAlways; for example, ChopIfLong becomes ChopAlways.
                if (layoutOptions.OpeningParenthesisBreakType != BreakType.Never)
                {
                    layoutOptions.OpeningParenthesisBreakType = BreakType.ChopAlways;
                }
                if (layoutOptions.CteColumnsOpeningParenthesisBreakType != BreakType.Never)
                {
                    layoutOptions.CteColumnsOpeningParenthesisBreakType = BreakType.ChopAlways;
                }
                if (layoutOptions.CteContentsOpeningParenthesisBreakType != BreakType.Never)
                {
                    layoutOptions.CteContentsOpeningParenthesisBreakType = BreakType.ChopAlways;
                }
                if (layoutOptions.InValuesOpeningParenthesisBreakType != BreakType.Never)
                {
                    layoutOptions.InValuesOpeningParenthesisBreakType = BreakType.ChopAlways;
                }
            }
            // ToContents becomes Tabbed or ToOpeningBracket, chosen by the indent flag that step 2
            // may have set.
            if (layoutOptions.OptionsVersion < 5)
            {
                if (layoutOptions.ClosingParenthesisAlignment == ClosingParenthesisAlignment.ToContents)
                {
                    layoutOptions.ClosingParenthesisAlignment = layoutOptions.IndentParenthesisedExpression ?
                        ClosingParenthesisAlignment.Tabbed :
                        ClosingParenthesisAlignment.ToOpeningBracket;
                }
            }
            if (layoutOptions.OptionsVersion < 6)
            {
                // JoinOnConditionAlignment is changed only when the old flag is true; otherwise it
                // keeps its deserialized value.
                if (layoutOptions.VerticallyAlignJoinConditionWithJoinTable)
                {
                    layoutOptions.JoinOnConditionAlignment = JoinOnConditionAlignment.ToJoinTable;
                }
            }
            if (layoutOptions.OptionsVersion < 7)
            {
                // ChopIfLong becomes ChopAlways, and step 8 then reads that value. A join
                // condition that reaches ChopAlways here ends up as Never, with the ON keyword
                // placed on a new line.
                if (layoutOptions.JoinBreakType == BreakType.ChopIfLong)
                {
                    layoutOptions.JoinBreakType = BreakType.ChopAlways;
                }
                if (layoutOptions.JoinConditionBreakType == BreakType.ChopIfLong)
                {
                    layoutOptions.JoinConditionBreakType = BreakType.ChopAlways;
                }
            }
            if (layoutOptions.OptionsVersion < 8)
            {
                if (layoutOptions.JoinConditionBreakType == BreakType.ChopAlways)
                {
                    layoutOptions.PlaceJoinOnKeywordOnANewLine = true;
                    layoutOptions.JoinConditionBreakType = BreakType.Never;
                }
            }
            if (layoutOptions.OptionsVersion < 9)
            {
                // When the old create-table flag was off, the first definition break becomes
                // Never; step 11 later copies this into procedure parameters.
                if (!layoutOptions.CreateTableBreakBeforeFirstListItem)
                {
                    layoutOptions.FirstCreateAlterDefintionBreakType = BreakType.Never;
                }
            }
            if (layoutOptions.OptionsVersion < 10)
            {
                // The global first-item break type is copied into the FROM, WHERE and GROUP
                // BY/ORDER BY settings, and the global flag is then cleared.
                if (layoutOptions.UseGlobalListOptionsForDmlStatements)
                {
                    layoutOptions.FromClauseFirstItemBreakType = layoutOptions.FirstListItemBreakType;
                    layoutOptions.WhereClauseFirstItemBreakType = layoutOptions.FirstListItemBreakType;
                    layoutOptions.GroupByOrderByFirstItemBreakType = layoutOptions.FirstListItemBreakType;
                    layoutOptions.UseGlobalListOptionsForDmlStatements = false;
                }
            }
            if (layoutOptions.OptionsVersion < 11)
            {
                // Folds the individual parenthesis settings into one layout value through
                // ParenthesisLayoutConverter. The CTE layout reuses the general
                // closing-parenthesis flag and alignment.
                layoutOptions.ParenthesisLayout = ParenthesisLayoutConverter.GetParenthesesLayoutFromIndividualOptions(layoutOptions.OpeningParenthesisBreakType, layoutOptions.OpeningParenthesisAlignment, layoutOptions.PlaceClosingParenthesisOnNewLine, layoutOptions.ClosingParenthesisAlignment, layoutOptions.ParenthesisedExpressionBreakType);
                layoutOptions.CreateAlterParenthesisLayout = ParenthesisLayoutConverter.GetParenthesesLayoutFromIndividualOptions(layoutOptions.CreateAlterOpeningParenthesisBreakType, layoutOptions.CreateAlterOpeningParenthesisAlignment, layoutOptions.CreateAlterPlaceClosingParenthesisOnNewLine, layoutOptions.CreateAlterClosingParenthesisAlignment, layoutOptions.FirstCreateAlterDefintionBreakType);
                layoutOptions.CteContentsParenthesisLayout = ParenthesisLayoutConverter.GetParenthesesLayoutFromIndividualOptions(layoutOptions.CteContentsOpeningParenthesisBreakType, layoutOptions.CteContentsOpeningParenthesisAlignment, layoutOptions.PlaceClosingParenthesisOnNewLine, layoutOptions.ClosingParenthesisAlignment, layoutOptions.CteContentsParenthesisedExpressionBreakType);
                layoutOptions.FirstCreateProcedureParamBreakType = layoutOptions.FirstCreateAlterDefintionBreakType;

                // When create/alter statements did not override the parenthesis options, the
                // override is switched on and filled from the general layout and indent. This
                // replaces the CreateAlterParenthesisLayout computed just above.
                if (!layoutOptions.OverrideParenthesesOptionsForCreateAlterStatements)
                {
                    layoutOptions.OverrideParenthesesOptionsForCreateAlterStatements = true;
                    layoutOptions.CreateAlterParenthesisLayout = layoutOptions.ParenthesisLayout;
                    layoutOptions.CreateAlterIndentParenthesisedExpression = layoutOptions.IndentParenthesisedExpression;
                }
            }
            if (layoutOptions.OptionsVersion < 12)
            {
                // INSERT column lists copy the general parenthesis layout, the general indent flag
                // and the subsequent-item break type.
                layoutOptions.InsertColumnListParenthesisLayout = layoutOptions.ParenthesisLayout;
                layoutOptions.IndentInsertColumnListsParenthesisedExpression = layoutOptions.IndentParenthesisedExpression;
                layoutOptions.SubsequentInsertColumnsListItemsBreakType = layoutOptions.SubsequentListItemsBreakType;
                // VALUES lists get an expanded form of ParenthesisLayout when the first list item
                // chops always, or chops if long or multiple. In all other cases they get a
                // compact form.
                if (layoutOptions.FirstListItemBreakType == BreakType.ChopAlways || layoutOptions.FirstListItemBreakType == BreakType.ChopIfLongOrMultipleItems)
                {
                    layoutOptions.InsertValuesListParenthesisLayout = ParenthesisLayoutConverter.ToExpandedLayout(layoutOptions.ParenthesisLayout);
                }
                else
                {
                    layoutOptions.InsertValuesListParenthesisLayout = ParenthesisLayoutConverter.ToCompactLayout(layoutOptions.ParenthesisLayout);
                }
                layoutOptions.IndentInsertValuesListsParenthesisedExpression = layoutOptions.IndentParenthesisedExpression;
            }

            // Ensure the options are upgraded to the latest version
            layoutOptions.OptionsVersion = 12;
        }
    }
}
