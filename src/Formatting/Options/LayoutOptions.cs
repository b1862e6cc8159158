/*
 * Holds one full set of formatting layout settings (alignment, line breaks, casing, spacing and
 * collapse thresholds) as private fields behind public properties, and raises PropertyChanged only
 * when a setter actually changes a stored value. Many defaults come from field initializers.
 * Fields without one start at the language default (false, 0, null or an enum's zero value),
 * except the BeforeAndAfter properties, which the constructor fills by reflection when they are
 * still null. CopyFrom, the private Equals and the constructor all walk GetType().GetProperties(),
 * so every public property takes part in copying and comparison, including the obsolete ones,
 * Name, OptionsVersion and IsEmbeddedStyle. Clone is a plain memberwise copy that bypasses the
 * setters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Format.Engine.Formatting.Options
{
    /// <summary>
    /// Every public property except IsEmbeddedStyle reads a private field and writes it through
    /// SetProperty. The fields sit in two blocks: the one at the top has an explicit initializer on
    /// every field, while the INTERNAL block near the end has none, so those settings start at the
    /// language default.
    /// </summary>
    public class LayoutOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// Internal compile-time constant. Nothing in this class copies it into OptionsVersion,
        /// whose backing field starts at 0, so a freshly constructed instance reports version 0
        /// until a caller assigns one.
        /// </summary>
        internal const int CurrentOptionsVersion = 12;

        // ALIGNMENT

        private bool _alignCaseElseToWhen = true;
        private BooleanOperatorAlignment _booleanOperatorAlignment = BooleanOperatorAlignment.ToStatement;

        /// <summary>
        /// Field initializers run before the constructor body, so by the time the constructor's
        /// reflection loop runs, every field in this block already holds the value written here.
        /// </summary>
        private BreakType _booleanOperatorBreakType = BreakType.ChopAlways;
        private bool _breakAssignmentIfLong = true;
        private bool _breakOnConstraints = true;

        // CASING

        private Casing _builtInDataTypeCasing = Casing.LeaveAsIs;
        private Casing _builtInFunctionCasing = Casing.LeaveAsIs;

        private CaseEndAlignment _caseEndAlignment = CaseEndAlignment.ToCase;
        /// <summary>
        /// CaseExpressionAlignment and CaseWhenElseAlignment both default to Tabbed, while
        /// CaseEndAlignment defaults to ToCase. Each is stored independently, and setting one never
        /// changes another.
        /// </summary>
        private CaseExpressionAlignment _caseExpressionAlignment = CaseExpressionAlignment.Tabbed;
        private CaseWhenElseAlignment _caseWhenElseAlignment = CaseWhenElseAlignment.Tabbed;

        private ClauseAlignment _clauseAlignment = ClauseAlignment.ToStatement;

        private ClosingParenthesisAlignment _closingParenthesisAlignment = ClosingParenthesisAlignment.ToClause;
        /// <summary>
        /// The six CollapseIf...CharacterCount defaults starting here all equal the WrapColumn
        /// default of 78, but they are separate fields. Changing WrapColumn leaves every threshold
        /// at its own value, and nothing in this class keeps them in step.
        /// </summary>
        private int _collapseCaseIfShortCharacterCount = 78;
        private int _collapseIfShortControlFlowCharacterCount = 78;
        private int _collapseIfShortDdlCharacterCount = 78;
        private int _collapseIfShortDmlCharacterCount = 78;
        private int _collapseIfShortParenthesesContentsCharacterCount = 78;
        private int _collapseIfShortSubqueryCharacterCount = 78;
        private bool _collapseShortDdlStatements = true;
        /// <summary>
        /// CommaAlignment defaults to ToList, while PlaceCommasBeforeListItems has its field in the
        /// INTERNAL block and so starts false.
        /// </summary>
        private CommaAlignment _commaAlignment = CommaAlignment.ToList;
        private BreakType _constraintColumnsBreakType = BreakType.ChopIfLong;
        private ClosingParenthesisAlignment _createAlterClosingParenthesisAlignment = ClosingParenthesisAlignment.ToClause;
        private ClauseAlignment _createAlterOpeningParenthesisAlignment = ClauseAlignment.ToStatement;

        /// <summary>
        /// This and the neighbouring create/alter and CTE parenthesis break fields default to
        /// Never. Several of them back obsolete properties, yet they are still copied and compared
        /// like current options.
        /// </summary>
        private BreakType _createAlterOpeningParenthesisBreakType = BreakType.Never;
        private BreakType _createAlterParenthesisedExpressionBreakType = BreakType.Never;
        private bool _createAlterPlaceClosingParenthesisOnNewLine = true;
        private ClauseAlignment _cteAsAlignment = ClauseAlignment.ToStatement;
        private ClauseAlignment _cteColumnsOpeningParenthesisAlignment = ClauseAlignment.ToStatement;
        private BreakType _cteColumnsOpeningParenthesisBreakType = BreakType.Never;
        private ClauseAlignment _cteContentsOpeningParenthesisAlignment = ClauseAlignment.ToStatement;
        private BreakType _cteContentsOpeningParenthesisBreakType = BreakType.Never;

        /// <summary>
        /// Although marked obsolete, this field is still read and written by its obsolete property.
        /// Because CopyFrom and Equals enumerate properties by reflection, its value is still
        /// copied and compared.
        /// </summary>
        [Obsolete]
        private ParenthesisedExpressionAlignment _cteContentsParenthesisedExpressionAlignment = ParenthesisedExpressionAlignment.ToStartOfOpeningBracket;

        private BreakType _cteContentsParenthesisedExpressionBreakType = BreakType.Never;

        // DEFINITIONS

        private BreakType _firstCreateAlterDefintionBreakType = BreakType.ChopIfLongOrMultipleItems;
        /// <summary>
        /// Defaults to ChopIfLongOrMultipleItems, like the obsolete create/alter definition break
        /// type just before it. The two are stored separately, so setting one does not affect the
        /// other.
        /// </summary>
        private BreakType _firstCreateProcedureParamBreakType = BreakType.ChopIfLongOrMultipleItems;
        private BreakType _firstListItemBreakType = BreakType.Never;
        private BreakType _fromClauseFirstItemBreakType = BreakType.Never;
        private BreakType _functionArgumentsBreakType = BreakType.ChopIfLong;
        private Casing _globalVariablesCasing = Casing.LeaveAsIs;
        private BreakType _groupByOrderByFirstItemBreakType = BreakType.Never;
        private bool _indentBlockContents = true;
        private BreakType _inValuesFirstItemBreakType = BreakType.SimpleWrap;
        private ClauseAlignment _inValuesOpeningParenthesisAlignment = ClauseAlignment.ToStatement;
        private BreakType _inValuesOpeningParenthesisBreakType = BreakType.Never;
        private BreakType _inValuesSubsequentListItemsBreakType = BreakType.SimpleWrap;
        private BreakType _joinBreakType = BreakType.ChopAlways;
        private ClauseAlignment _joinClauseAlignment = ClauseAlignment.ToStatement;
        private BreakType _joinConditionBreakType = BreakType.Never;
        private JoinOnAlignment _joinOnAlignment = JoinOnAlignment.ToJoin;
        private JoinOnConditionAlignment _joinOnConditionAlignment = JoinOnConditionAlignment.ToOnKeyword;
        /// <summary>
        /// These counts have no range check in their setters. Zero or a negative number is stored
        /// exactly as given, and SetProperty only compares it with the current value.
        /// </summary>
        private int _numberOfEmptyLinesAfterBatchSeparator = 1;
        private int _numberOfEmptyLinesBetweenStatements = 1;
        /// <summary>
        /// Defaults to 4. Like every int option here, it is accepted without validation, so 0 is
        /// stored as is.
        /// </summary>
        private int _numberOfSpacesInTab = 4;
        private ClauseAlignment _openingParenthesisAlignment = ClauseAlignment.ToStatement;

        private BreakType _openingParenthesisBreakType = BreakType.Never;

        /// <summary>
        /// Defaults to true and backs an obsolete property, but it is still part of equality. Two
        /// instances that differ only here are unequal.
        /// </summary>
        private bool _overrideParenthesesOptionsForCreateAlterStatements = true;

        [Obsolete]
        private ParenthesisedExpressionAlignment
            _parenthesisedExpressionAlignment = ParenthesisedExpressionAlignment.ToStartOfOpeningBracket;

        private BreakType _parenthesisedExpressionBreakType = BreakType.Never;
        private bool _placeBeginOnNewLine = true;
        private bool _placeCaseElseOnNewLine = true;
        private bool _placeCaseEndOnNewLine = true;
        private bool _placeCaseExpressionOnNewLine = true;
        /// <summary>
        /// CasePlaceFirstWhenOnNewLine is an enum rather than a bool, unlike the neighbouring
        /// PlaceCase... flags. It defaults to Always.
        /// </summary>
        private CasePlaceFirstWhenOnNewLine _placeCaseFirstWhenOnNewLine = CasePlaceFirstWhenOnNewLine.Always;
        private bool _preferBreakBeforeBetweenAndKeyword = true;
        private bool _preferBreakBeforeBetweenKeyword = true;
        private bool _preferBreakBeforeConditionOperator = true;
        private bool _preferBreakBeforeEquals = true;

        private Casing _reservedKeywordsCasing = Casing.LeaveAsIs;
        private SemicolonWhitespace _semicolonWhitespace = SemicolonWhitespace.None;

        /// <summary>
        /// These four BeforeAndAfter fields are created here, so the constructor's null check finds
        /// them set and leaves them alone. The other four BeforeAndAfter fields, in the INTERNAL
        /// block, have no initializer, and the constructor fills them instead.
        /// </summary>
        private BeforeAndAfter _spacesAroundArithmeticOperators = new BeforeAndAfter(true);
        private BeforeAndAfter _spacesAroundComparisonOperators = new BeforeAndAfter(true);
        private BeforeAndAfter _spacesAroundFunctionCalls = new BeforeAndAfter(false, true);
        private BeforeAndAfter _spacesAroundParentheses = new BeforeAndAfter(true);
        /// <summary>
        /// Defaults to OnlySpaces. NumberOfSpacesInTab is a separate setting, and nothing here
        /// derives one from the other.
        /// </summary>
        private TabBehaviour _spacesOrTabs = TabBehaviour.OnlySpaces;
        private BreakType _subsequentInsertColumnsListItemsBreakType = BreakType.ChopAlways;
        private BreakType _subsequentInsertValuesListItemsBreakType = BreakType.SimpleWrap;
        private BreakType _subsequentListItemsBreakType = BreakType.ChopAlways;
        private BreakType _whereClauseFirstItemBreakType = BreakType.Never;
        /// <summary>
        /// Shares the 78 default with the collapse thresholds, but it is stored on its own.
        /// Assigning WrapColumn = 100 leaves every CollapseIf...CharacterCount at 78.
        /// </summary>
        private int _wrapColumn = 78;
        private bool _wrapLongLines = true;

        /// <summary>
        /// Walks every public property of the runtime type. For each property typed exactly
        /// BeforeAndAfter whose getter returns null, it assigns new BeforeAndAfter(false) through
        /// the setter. With the fields as declared, this fills SpacesAroundCommas,
        /// SpacesAroundFunctionCallArguments, SpacesAroundInPredicateContents and
        /// SpacesAroundParenthesesContents, and skips the four that have initializers. Because
        /// GetType() returns the runtime type, BeforeAndAfter properties declared on a subclass are
        /// covered as well.
        /// </summary>
        public LayoutOptions()
        {
            // Default null BeforeAndAfter properties to avoid NRE on deserializing. (e.g. SpacesAroundCommas)
            foreach (var property in GetType().GetProperties())
            {
                // The test compares the declared property type for exact equality, so only
                // properties declared as BeforeAndAfter itself qualify. Non-null values, whether
                // from initializers or anything already set, are never replaced.
                if (property.PropertyType == typeof(BeforeAndAfter) && property.GetValue(this, null) == null)
                {
                    var value = new BeforeAndAfter(false);
                    // Writing through the setter goes via SetProperty and so invokes
                    // PropertyChanged. Inside the constructor no outside code can have subscribed
                    // yet, so the event has no handlers at this point.
                    property.SetValue(this, value, null);
                }
            }
        }

        /// <summary>
        /// An auto-property with no SetProperty call, so changing it raises no PropertyChanged.
        /// [IgnoreDataMember] leaves it out of data-contract serialization, but CopyFrom and Equals
        /// still include it because they enumerate properties by reflection.
        /// </summary>
        [IgnoreDataMember]
        public bool IsEmbeddedStyle { get; set; }

        /// <summary>
        /// Starts false because its field has no initializer. Like every other property it is
        /// copied and compared, so an otherwise identical instance with a different value here is
        /// not equal.
        /// </summary>
        public bool IsMigratedStyle
        {
            get => _isMigratedStyle;
            set => SetProperty(ref _isMigratedStyle, value);
        }

        /// <summary>
        /// Name is an ordinary property, so Equals treats two instances that differ only in Name as
        /// unequal, and CopyFrom overwrites the target's Name too. It is null until assigned.
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Stored, copied and compared like any other option. Nothing in this class checks it
        /// against CurrentOptionsVersion or changes other settings based on it.
        /// </summary>
        public int OptionsVersion
        {
            get => _optionsVersion;
            set => SetProperty(ref _optionsVersion, value);
        }

        /// <summary>
        /// This shows the pattern every SetProperty-backed property follows. The getter returns the
        /// field, and the setter passes it to SetProperty, which assigns and notifies only on a
        /// real change. Setting true while the value is already true raises no event.
        /// </summary>
        public bool IndentBlockContents
        {
            get => _indentBlockContents;
            set => SetProperty(ref _indentBlockContents, value);
        }

        public bool PlaceBeginOnNewLine
        {
            get => _placeBeginOnNewLine;
            set => SetProperty(ref _placeBeginOnNewLine, value);
        }

        /// <summary>
        /// Its backing field is in the INTERNAL block with no initializer, so it defaults to false,
        /// while IndentBlockContents and PlaceBeginOnNewLine default to true.
        /// </summary>
        public bool IndentBeginEndKeywords
        {
            get => _indentBeginEndKeywords;
            set => SetProperty(ref _indentBeginEndKeywords, value);
        }

        public ClauseAlignment ClauseAlignment
        {
            get => _clauseAlignment;
            set => SetProperty(ref _clauseAlignment, value);
        }

        public ClauseAlignment JoinClauseAlignment
        {
            get => _joinClauseAlignment;
            set => SetProperty(ref _joinClauseAlignment, value);
        }

        public JoinOnAlignment JoinOnAlignment
        {
            get => _joinOnAlignment;
            set => SetProperty(ref _joinOnAlignment, value);
        }

        /// <summary>
        /// Obsolete only causes compiler warnings for code that uses it. Reflection still lists the
        /// property, so CopyFrom copies it and Equals compares it.
        /// </summary>
        [Obsolete]
        public bool VerticallyAlignJoinConditionWithJoinTable
        {
            get => _verticallyAlignJoinConditionWithJoinTable;
            set => SetProperty(ref _verticallyAlignJoinConditionWithJoinTable, value);
        }

        public JoinOnConditionAlignment JoinOnConditionAlignment
        {
            get => _joinOnConditionAlignment;
            set => SetProperty(ref _joinOnConditionAlignment, value);
        }

        public BooleanOperatorAlignment BooleanOperatorAlignment
        {
            get => _booleanOperatorAlignment;
            set => SetProperty(ref _booleanOperatorAlignment, value);
        }

        /// <summary>
        /// Its field has no initializer, so it starts at BetweenAndAlignment's zero value, unlike
        /// BooleanOperatorAlignment, which is set explicitly to ToStatement.
        /// </summary>
        public BetweenAndAlignment BetweenAndAlignment
        {
            get => _betweenAndAlignment;
            set => SetProperty(ref _betweenAndAlignment, value);
        }

        public bool PreferBreakBeforeBetweenKeyword
        {
            get => _preferBreakBeforeBetweenKeyword;
            set => SetProperty(ref _preferBreakBeforeBetweenKeyword, value);
        }

        public bool PreferBreakBeforeBetweenAndKeyword
        {
            get => _preferBreakBeforeBetweenAndKeyword;
            set => SetProperty(ref _preferBreakBeforeBetweenAndKeyword, value);
        }

        /// <summary>
        /// Defaults to true. Despite being obsolete, its setter still raises PropertyChanged like
        /// any current option.
        /// </summary>
        [Obsolete]
        public bool OverrideParenthesesOptionsForCreateAlterStatements
        {
            get => _overrideParenthesesOptionsForCreateAlterStatements;
            set => SetProperty(ref _overrideParenthesesOptionsForCreateAlterStatements, value);
        }

        [Obsolete]
        public ClauseAlignment OpeningParenthesisAlignment
        {
            get => _openingParenthesisAlignment;
            set => SetProperty(ref _openingParenthesisAlignment, value);
        }

        [Obsolete]
        public ClauseAlignment CreateAlterOpeningParenthesisAlignment
        {
            get => _createAlterOpeningParenthesisAlignment;
            set => SetProperty(ref _createAlterOpeningParenthesisAlignment, value);
        }

        public ClauseAlignment InValuesOpeningParenthesisAlignment
        {
            get => _inValuesOpeningParenthesisAlignment;
            set => SetProperty(ref _inValuesOpeningParenthesisAlignment, value);
        }

        public ClauseAlignment CteColumnsOpeningParenthesisAlignment
        {
            get => _cteColumnsOpeningParenthesisAlignment;
            set => SetProperty(ref _cteColumnsOpeningParenthesisAlignment, value);
        }

        [Obsolete]
        public ClauseAlignment CteContentsOpeningParenthesisAlignment
        {
            get => _cteContentsOpeningParenthesisAlignment;
            set => SetProperty(ref _cteContentsOpeningParenthesisAlignment, value);
        }

        public ClauseAlignment CteAsAlignment
        {
            get => _cteAsAlignment;
            set => SetProperty(ref _cteAsAlignment, value);
        }

        public bool IndentCteName
        {
            get => _indentCteName;
            set => SetProperty(ref _indentCteName, value);
        }

        [Obsolete]
        public ParenthesisedExpressionAlignment ParenthesisedExpressionAlignment
        {
            get => _parenthesisedExpressionAlignment;
            set => SetProperty(ref _parenthesisedExpressionAlignment, value);
        }

        /// <summary>
        /// ParenthesisLayout and CreateAlterParenthesisLayout have no field initializer, so both
        /// start at the enum's zero value and can differ only after a caller sets them.
        /// </summary>
        public ParenthesisLayout ParenthesisLayout
        {
            get => _parenthesisLayout;
            set => SetProperty(ref _parenthesisLayout, value);
        }

        public ParenthesisLayout CreateAlterParenthesisLayout
        {
            get => _createAlterParenthesisLayout;
            set => SetProperty(ref _createAlterParenthesisLayout, value);
        }

        /// <summary>
        /// Defaults to false, as does CreateAlterIndentParenthesisedExpression. The two are
        /// independent settings.
        /// </summary>
        public bool IndentParenthesisedExpression
        {
            get => _indentParenthesisedExpression;
            set => SetProperty(ref _indentParenthesisedExpression, value);
        }

        public bool CreateAlterIndentParenthesisedExpression
        {
            get => _createAlterIndentParenthesisedExpression;
            set => SetProperty(ref _createAlterIndentParenthesisedExpression, value);
        }

        public bool IndentCteContents
        {
            get => _indentCteContents;
            set => SetProperty(ref _indentCteContents, value);
        }

        [Obsolete]
        public ParenthesisedExpressionAlignment CteContentsParenthesisedExpressionAlignment
        {
            get => _cteContentsParenthesisedExpressionAlignment;
            set => SetProperty(ref _cteContentsParenthesisedExpressionAlignment, value);
        }

        [Obsolete]
        public bool PlaceClosingParenthesisOnNewLine
        {
            get => _placeClosingParenthesisOnNewLine;
            set => SetProperty(ref _placeClosingParenthesisOnNewLine, value);
        }

        [Obsolete]
        public bool CreateAlterPlaceClosingParenthesisOnNewLine
        {
            get => _createAlterPlaceClosingParenthesisOnNewLine;
            set => SetProperty(ref _createAlterPlaceClosingParenthesisOnNewLine, value);
        }

        [Obsolete]
        public ClosingParenthesisAlignment ClosingParenthesisAlignment
        {
            get => _closingParenthesisAlignment;
            set => SetProperty(ref _closingParenthesisAlignment, value);
        }

        [Obsolete]
        public ClosingParenthesisAlignment CreateAlterClosingParenthesisAlignment
        {
            get => _createAlterClosingParenthesisAlignment;
            set => SetProperty(ref _createAlterClosingParenthesisAlignment, value);
        }

        /// <summary>
        /// Defaults to false. CommaAlignment is stored separately and keeps its ToList default
        /// regardless of this flag.
        /// </summary>
        public bool PlaceCommasBeforeListItems
        {
            get => _placeCommasBeforeListItems;
            set => SetProperty(ref _placeCommasBeforeListItems, value);
        }

        public CommaAlignment CommaAlignment
        {
            get => _commaAlignment;
            set => SetProperty(ref _commaAlignment, value);
        }

        public bool PlaceCaseExpressionOnNewLine
        {
            get => _placeCaseExpressionOnNewLine;
            set => SetProperty(ref _placeCaseExpressionOnNewLine, value);
        }

        public bool PlaceCaseEndOnNewLine
        {
            get => _placeCaseEndOnNewLine;
            set => SetProperty(ref _placeCaseEndOnNewLine, value);
        }

        public bool PlaceCaseElseOnNewLine
        {
            get => _placeCaseElseOnNewLine;
            set => SetProperty(ref _placeCaseElseOnNewLine, value);
        }

        /// <summary>
        /// One of the few case-related flags with an explicit default of true. The PlaceCase...
        /// flags above it are also true, while CollapseCaseExpressionIfShort and
        /// PreferBreakBeforeThenKeyword start false.
        /// </summary>
        public bool AlignCaseElseToWhen
        {
            get => _alignCaseElseToWhen;
            set => SetProperty(ref _alignCaseElseToWhen, value);
        }

        public CasePlaceFirstWhenOnNewLine PlaceCaseFirstWhenOnNewLine
        {
            get => _placeCaseFirstWhenOnNewLine;
            set => SetProperty(ref _placeCaseFirstWhenOnNewLine, value);
        }

        public CaseExpressionAlignment CaseExpressionAlignment
        {
            get => _caseExpressionAlignment;
            set => SetProperty(ref _caseExpressionAlignment, value);
        }

        public CaseWhenElseAlignment CaseWhenElseAlignment
        {
            get => _caseWhenElseAlignment;
            set => SetProperty(ref _caseWhenElseAlignment, value);
        }

        public CaseEndAlignment CaseEndAlignment
        {
            get => _caseEndAlignment;
            set => SetProperty(ref _caseEndAlignment, value);
        }

        /// <summary>
        /// Defaults to false, while CollapseCaseIfShortCharacterCount defaults to 78. The flag and
        /// the threshold are independent fields, and neither setter touches the other.
        /// </summary>
        public bool CollapseCaseExpressionIfShort
        {
            get => _collapseCaseExpressionIfShort;
            set => SetProperty(ref _collapseCaseExpressionIfShort, value);
        }

        public int CollapseCaseIfShortCharacterCount
        {
            get => _collapseCaseIfShortCharacterCount;
            // Accepts any int, including 0 or negatives. SetProperty only skips the write when the
            // new count equals the stored one.
            set => SetProperty(ref _collapseCaseIfShortCharacterCount, value);
        }


        public bool PreferBreakBeforeThenKeyword
        {
            get => _preferBreakBeforeThenKeyword;
            set => SetProperty(ref _preferBreakBeforeThenKeyword, value);
        }

        public bool IndentListItems
        {
            get => _indentListItems;
            set => SetProperty(ref _indentListItems, value);
        }

        /// <summary>
        /// Its field is in the INTERNAL block, so the default is 0. There is no lower or upper
        /// bound on what a caller may store.
        /// </summary>
        public int ClauseIndentation
        {
            get => _clauseIndentation;
            set => SetProperty(ref _clauseIndentation, value);
        }

        public bool IndentDdlClauses
        {
            get => _indentDdlClauses;
            set => SetProperty(ref _indentDdlClauses, value);
        }

        /// <summary>
        /// This and the other VerticallyAlign... flags all have uninitialized backing fields, so
        /// every one of them defaults to false.
        /// </summary>
        public bool VerticallyAlignListItemComments
        {
            get => _verticallyAlignListItemComments;
            set => SetProperty(ref _verticallyAlignListItemComments, value);
        }

        public bool VerticallyAlignAliases
        {
            get => _verticallyAlignAliases;
            set => SetProperty(ref _verticallyAlignAliases, value);
        }

        public bool VerticallyAlignClauseItems
        {
            get => _verticallyAlignClauseItems;
            set => SetProperty(ref _verticallyAlignClauseItems, value);
        }

        public bool VerticallyAlignListItems
        {
            get => _verticallyAlignListItems;
            set => SetProperty(ref _verticallyAlignListItems, value);
        }

        public bool VerticallyAlignColumnDefinitions
        {
            get => _verticallyAlignColumnDefinitions;
            set => SetProperty(ref _verticallyAlignColumnDefinitions, value);
        }

        public bool VerticallyAlignDataTypes
        {
            get => _verticallyAlignDataTypes;
            set => SetProperty(ref _verticallyAlignDataTypes, value);
        }

        public bool VerticallyAlignComparisonOperators
        {
            get => _verticallyAlignComparisonOperators;
            set => SetProperty(ref _verticallyAlignComparisonOperators, value);
        }

        public bool CollapseShortSubqueries
        {
            get => _collapseShortSubqueries;
            set => SetProperty(ref _collapseShortSubqueries, value);
        }

        public bool CollapseShortDmlStatements
        {
            get => _collapseShortDmlStatements;
            set => SetProperty(ref _collapseShortDmlStatements, value);
        }

        /// <summary>
        /// Defaults to true, while the other CollapseShort... flags (subqueries, DML, control flow,
        /// parentheses contents) and CollapseCaseExpressionIfShort default to false.
        /// </summary>
        public bool CollapseShortDdlStatements
        {
            get => _collapseShortDdlStatements;
            set => SetProperty(ref _collapseShortDdlStatements, value);
        }

        public bool CollapseShortControlFlowStatements
        {
            get => _collapseShortControlFlowStatements;
            set => SetProperty(ref _collapseShortControlFlowStatements, value);
        }

        public bool CollapseShortParenthesesContents
        {
            get => _collapseShortParenthesesContents;
            set => SetProperty(ref _collapseShortParenthesesContents, value);
        }

        /// <summary>
        /// Both empty-line counts default to 1. Any int is accepted, and 0 is a valid stored value.
        /// </summary>
        public int NumberOfEmptyLinesBetweenStatements
        {
            get => _numberOfEmptyLinesBetweenStatements;
            set => SetProperty(ref _numberOfEmptyLinesBetweenStatements, value);
        }

        public int NumberOfEmptyLinesAfterBatchSeparator
        {
            get => _numberOfEmptyLinesAfterBatchSeparator;
            set => SetProperty(ref _numberOfEmptyLinesAfterBatchSeparator, value);
        }

        /// <summary>
        /// After construction this holds the BeforeAndAfter(false) the constructor assigned. The
        /// setter does not reject null, though, so a later null assignment is stored and kept.
        /// </summary>
        public BeforeAndAfter SpacesAroundParenthesesContents
        {
            get => _spacesAroundParenthesesContents;
            set => SetProperty(ref _spacesAroundParenthesesContents, value);
        }

        public BeforeAndAfter SpacesAroundInPredicateContents
        {
            get => _spacesAroundInPredicateContents;
            set => SetProperty(ref _spacesAroundInPredicateContents, value);
        }

        public BeforeAndAfter SpacesAroundParentheses
        {
            get => _spacesAroundParentheses;
            set => SetProperty(ref _spacesAroundParentheses, value);
        }

        public BeforeAndAfter SpacesAroundFunctionCalls
        {
            get => _spacesAroundFunctionCalls;
            set => SetProperty(ref _spacesAroundFunctionCalls, value);
        }

        public BeforeAndAfter SpacesAroundFunctionCallArguments
        {
            get => _spacesAroundFunctionCallArguments;
            set => SetProperty(ref _spacesAroundFunctionCallArguments, value);
        }

        public BeforeAndAfter SpacesAroundComparisonOperators
        {
            get => _spacesAroundComparisonOperators;
            set => SetProperty(ref _spacesAroundComparisonOperators, value);
        }

        public BeforeAndAfter SpacesAroundArithmeticOperators
        {
            get => _spacesAroundArithmeticOperators;
            set => SetProperty(ref _spacesAroundArithmeticOperators, value);
        }

        /// <summary>
        /// The constructor's opening comment names this property: its field has no initializer, so
        /// the reflection loop gives it BeforeAndAfter(false) before any caller can read it.
        /// </summary>
        public BeforeAndAfter SpacesAroundCommas
        {
            get => _spacesAroundCommas;
            set => SetProperty(ref _spacesAroundCommas, value);
        }

        public TabBehaviour SpacesOrTabs
        {
            get => _spacesOrTabs;
            set => SetProperty(ref _spacesOrTabs, value);
        }

        /// <summary>
        /// Defaults to 4. It is stored separately from SpacesOrTabs, so changing it raises only its
        /// own PropertyChanged.
        /// </summary>
        public int NumberOfSpacesInTab
        {
            get => _numberOfSpacesInTab;
            set => SetProperty(ref _numberOfSpacesInTab, value);
        }

        /// <summary>
        /// Defaults to 78. Changing it raises PropertyChanged only for WrapColumn, not for the
        /// collapse thresholds that share its default.
        /// </summary>
        public int WrapColumn
        {
            get => _wrapColumn;
            set => SetProperty(ref _wrapColumn, value);
        }

        public int CollapseIfShortSubqueryCharacterCount
        {
            get => _collapseIfShortSubqueryCharacterCount;
            set => SetProperty(ref _collapseIfShortSubqueryCharacterCount, value);
        }

        public int CollapseIfShortDmlCharacterCount
        {
            get => _collapseIfShortDmlCharacterCount;
            set => SetProperty(ref _collapseIfShortDmlCharacterCount, value);
        }

        public int CollapseIfShortDdlCharacterCount
        {
            get => _collapseIfShortDdlCharacterCount;
            set => SetProperty(ref _collapseIfShortDdlCharacterCount, value);
        }

        public int CollapseIfShortControlFlowCharacterCount
        {
            get => _collapseIfShortControlFlowCharacterCount;
            set => SetProperty(ref _collapseIfShortControlFlowCharacterCount, value);
        }

        public int CollapseIfShortParenthesesContentsCharacterCount
        {
            get => _collapseIfShortParenthesesContentsCharacterCount;
            set => SetProperty(ref _collapseIfShortParenthesesContentsCharacterCount, value);
        }

        /// <summary>
        /// Its field is in the INTERNAL block, so it defaults to false.
        /// </summary>
        public bool AlignToTab
        {
            get => _alignToTab;
            set => SetProperty(ref _alignToTab, value);
        }

        // BREAKS

        public bool WrapLongLines
        {
            // Defaults to true. WrapColumn holds the column value separately, and either can be
            // changed without the other.
            get => _wrapLongLines;
            set => SetProperty(ref _wrapLongLines, value);
        }

        public BreakType ConstraintColumnsBreakType
        {
            get => _constraintColumnsBreakType;
            set => SetProperty(ref _constraintColumnsBreakType, value);
        }

        public BreakType FunctionArgumentsBreakType
        {
            get => _functionArgumentsBreakType;
            set => SetProperty(ref _functionArgumentsBreakType, value);
        }

        [Obsolete]
        public BreakType OpeningParenthesisBreakType
        {
            get => _openingParenthesisBreakType;
            set => SetProperty(ref _openingParenthesisBreakType, value);
        }

        [Obsolete]
        public BreakType CreateAlterOpeningParenthesisBreakType
        {
            get => _createAlterOpeningParenthesisBreakType;
            set => SetProperty(ref _createAlterOpeningParenthesisBreakType, value);
        }

        public BreakType InValuesOpeningParenthesisBreakType
        {
            get => _inValuesOpeningParenthesisBreakType;
            set => SetProperty(ref _inValuesOpeningParenthesisBreakType, value);
        }

        public BreakType CteColumnsOpeningParenthesisBreakType
        {
            get => _cteColumnsOpeningParenthesisBreakType;
            set => SetProperty(ref _cteColumnsOpeningParenthesisBreakType, value);
        }

        [Obsolete]
        public BreakType CteContentsOpeningParenthesisBreakType
        {
            get => _cteContentsOpeningParenthesisBreakType;
            set => SetProperty(ref _cteContentsOpeningParenthesisBreakType, value);
        }

        /// <summary>
        /// Its field has no initializer, so it starts at ParenthesisLayout's zero value, like the
        /// other ParenthesisLayout properties.
        /// </summary>
        public ParenthesisLayout CteContentsParenthesisLayout
        {
            get => _cteContentsParenthesisLayout;
            set => SetProperty(ref _cteContentsParenthesisLayout, value);
        }

        [Obsolete]
        public BreakType ParenthesisedExpressionBreakType
        {
            get => _parenthesisedExpressionBreakType;
            set => SetProperty(ref _parenthesisedExpressionBreakType, value);
        }

        [Obsolete]
        public BreakType CreateAlterParenthesisedExpressionBreakType
        {
            get => _createAlterParenthesisedExpressionBreakType;
            set => SetProperty(ref _createAlterParenthesisedExpressionBreakType, value);
        }

        [Obsolete]
        public BreakType CteContentsParenthesisedExpressionBreakType
        {
            get => _cteContentsParenthesisedExpressionBreakType;
            set => SetProperty(ref _cteContentsParenthesisedExpressionBreakType, value);
        }

        /// <summary>
        /// Defaults to ChopAlways, while JoinConditionBreakType defaults to Never. The join
        /// placement flags below all start false.
        /// </summary>
        public BreakType JoinBreakType
        {
            get => _joinBreakType;
            set => SetProperty(ref _joinBreakType, value);
        }

        public BreakType JoinConditionBreakType
        {
            get => _joinConditionBreakType;
            set => SetProperty(ref _joinConditionBreakType, value);
        }

        public bool PlaceJoinTableOnNewLine
        {
            get => _placeJoinTableOnNewLine;
            set => SetProperty(ref _placeJoinTableOnNewLine, value);
        }

        public bool PlaceJoinOnKeywordOnANewLine
        {
            get => _placeJoinOnKeywordOnANewLine;
            set => SetProperty(ref _placeJoinOnKeywordOnANewLine, value);
        }

        public bool IndentJoinTable
        {
            get => _indentJoinTable;
            set => SetProperty(ref _indentJoinTable, value);
        }

        public bool InsertEmptyLineBetweenJoins
        {
            get => _insertEmptyLineBetweenJoins;
            set => SetProperty(ref _insertEmptyLineBetweenJoins, value);
        }

        public BreakType BooleanOperatorBreakType
        {
            get => _booleanOperatorBreakType;
            set => SetProperty(ref _booleanOperatorBreakType, value);
        }

        public bool BreakOnConstraints
        {
            get => _breakOnConstraints;
            set => SetProperty(ref _breakOnConstraints, value);
        }

        /// <summary>
        /// FirstListItemBreakType defaults to Never, while SubsequentListItemsBreakType defaults to
        /// ChopAlways. The two are stored and notified separately.
        /// </summary>
        public BreakType FirstListItemBreakType
        {
            get => _firstListItemBreakType;
            set => SetProperty(ref _firstListItemBreakType, value);
        }

        public BreakType SubsequentListItemsBreakType
        {
            get => _subsequentListItemsBreakType;
            set => SetProperty(ref _subsequentListItemsBreakType, value);
        }

        public BreakType InValuesFirstItemBreakType
        {
            get => _inValuesFirstItemBreakType;
            set => SetProperty(ref _inValuesFirstItemBreakType, value);
        }

        public BreakType InValuesSubsequentListItemsBreakType
        {
            get => _inValuesSubsequentListItemsBreakType;
            set => SetProperty(ref _inValuesSubsequentListItemsBreakType, value);
        }

        [Obsolete]
        public BreakType FirstCreateAlterDefintionBreakType
        {
            get => _firstCreateAlterDefintionBreakType;
            set => SetProperty(ref _firstCreateAlterDefintionBreakType, value);
        }

        public BreakType FirstCreateProcedureParamBreakType
        {
            get => _firstCreateProcedureParamBreakType;
            set => SetProperty(ref _firstCreateProcedureParamBreakType, value);
        }

        /// <summary>
        /// Obsolete, and its field has no initializer, so it defaults to false. It is still copied
        /// and compared by reflection.
        /// </summary>
        [Obsolete]
        public bool CreateTableBreakBeforeFirstListItem
        {
            get => _createTableBreakBeforeFirstListItem;
            set => SetProperty(ref _createTableBreakBeforeFirstListItem, value);
        }

        /// <summary>
        /// All four casing properties default to LeaveAsIs. UseObjectDefinitionCase, just below, is
        /// a separate flag that starts false.
        /// </summary>
        public Casing ReservedKeywordsCasing
        {
            get => _reservedKeywordsCasing;
            set => SetProperty(ref _reservedKeywordsCasing, value);
        }

        public Casing BuiltInFunctionCasing
        {
            get => _builtInFunctionCasing;
            set => SetProperty(ref _builtInFunctionCasing, value);
        }

        public Casing BuiltInDataTypeCasing
        {
            get => _builtInDataTypeCasing;
            set => SetProperty(ref _builtInDataTypeCasing, value);
        }

        public Casing GlobalVariablesCasing
        {
            get => _globalVariablesCasing;
            set => SetProperty(ref _globalVariablesCasing, value);
        }

        public bool UseObjectDefinitionCase
        {
            get => _useObjectDefinitionCase;
            set => SetProperty(ref _useObjectDefinitionCase, value);
        }

        public bool PreferBreakBeforeCteName
        {
            get => _preferBreakBeforeCteName;
            set => SetProperty(ref _preferBreakBeforeCteName, value);
        }

        public bool PreferBreakBeforeAsKeyword
        {
            get => _preferBreakBeforeAsKeyword;
            set => SetProperty(ref _preferBreakBeforeAsKeyword, value);
        }

        public bool PreferBreakBeforeConditionOperator
        {
            get => _preferBreakBeforeConditionOperator;
            set => SetProperty(ref _preferBreakBeforeConditionOperator, value);
        }

        public bool NewLineAfterTopRowFilter
        {
            get => _newLineAfterTopRowFilter;
            set => SetProperty(ref _newLineAfterTopRowFilter, value);
        }

        public bool NewLineBeforeTopRowFilter
        {
            get => _newLineBeforeTopRowFilter;
            set => SetProperty(ref _newLineBeforeTopRowFilter, value);
        }

        [Obsolete]
        public bool NewLineForCorrelatedTableSource
        {
            get => _newLineForCorrelatedTableSource;
            set => SetProperty(ref _newLineForCorrelatedTableSource, value);
        }

        /// <summary>
        /// Defaults to true, as does PreferBreakBeforeEquals.
        /// </summary>
        public bool BreakAssignmentIfLong
        {
            get => _breakAssignmentIfLong;
            set => SetProperty(ref _breakAssignmentIfLong, value);
        }

        public bool PreferBreakBeforeEquals
        {
            get => _preferBreakBeforeEquals;
            set => SetProperty(ref _preferBreakBeforeEquals, value);
        }

        //WHITESPACE
        public bool PreserveLineSpacingBetweenStatements
        {
            // Both line-spacing preservation flags default to false. They are stored separately
            // from the NumberOfEmptyLines... counts, which keep their value of 1 whichever way
            // these are set.
            get => _preserveLineSpacingBetweenStatements;
            set => SetProperty(ref _preserveLineSpacingBetweenStatements, value);
        }

        public bool PreserveLineSpacingWithinStatements
        {
            get => _preserveLineSpacingWithinStatements;
            set => SetProperty(ref _preserveLineSpacingWithinStatements, value);
        }

        public bool SpaceBeforeUnits
        {
            get => _spaceBeforeUnits;
            set => SetProperty(ref _spaceBeforeUnits, value);
        }

        public bool SpaceInsideEmptyParentheses
        {
            get => _spaceInsideEmptyParentheses;
            set => SetProperty(ref _spaceInsideEmptyParentheses, value);
        }

        public bool SpaceBetweenDataTypeAndParameters
        {
            get => _spaceBetweenDataTypeAndParameters;
            set => SetProperty(ref _spaceBetweenDataTypeAndParameters, value);
        }

        /// <summary>
        /// Defaults to SemicolonWhitespace.None, set by its field initializer.
        /// </summary>
        public SemicolonWhitespace SemicolonWhitespace
        {
            get => _semicolonWhitespace;
            set => SetProperty(ref _semicolonWhitespace, value);
        }

        /// <summary>
        /// Obsolete, with an uninitialized field, so it defaults to false but still takes part in
        /// CopyFrom and Equals.
        /// </summary>
        [Obsolete]
        public bool UseGlobalListOptionsForDmlStatements
        {
            get => _useGlobalListOptionsForDmlStatements;
            set => SetProperty(ref _useGlobalListOptionsForDmlStatements, value);
        }

        /// <summary>
        /// The FROM, WHERE and GROUP BY/ORDER BY first-item break types all default to Never.
        /// </summary>
        public BreakType FromClauseFirstItemBreakType
        {
            get => _fromClauseFirstItemBreakType;
            set => SetProperty(ref _fromClauseFirstItemBreakType, value);
        }

        public BreakType WhereClauseFirstItemBreakType
        {
            get => _whereClauseFirstItemBreakType;
            set => SetProperty(ref _whereClauseFirstItemBreakType, value);
        }

        public BreakType GroupByOrderByFirstItemBreakType
        {
            get => _groupByOrderByFirstItemBreakType;
            set => SetProperty(ref _groupByOrderByFirstItemBreakType, value);
        }

        public bool PreferBreakBeforeInsertTable
        {
            get => _preferBreakBeforeInsertTable;
            set => SetProperty(ref _preferBreakBeforeInsertTable, value);
        }

        /// <summary>
        /// Both insert list layouts start at ParenthesisLayout's zero value, since their fields
        /// have no initializer.
        /// </summary>
        public ParenthesisLayout InsertColumnListParenthesisLayout
        {
            get => _insertColumnListParenthesisLayout;
            set => SetProperty(ref _insertColumnListParenthesisLayout, value);
        }

        public ParenthesisLayout InsertValuesListParenthesisLayout
        {
            get => _insertValuesListParenthesisLayout;
            set => SetProperty(ref _insertValuesListParenthesisLayout, value);
        }

        public bool IndentInsertColumnListsParenthesisedExpression
        {
            get => _indentInsertColumnListsParenthesisedExpression;
            set => SetProperty(ref _indentInsertColumnListsParenthesisedExpression, value);
        }

        public bool IndentInsertValuesListsParenthesisedExpression
        {
            get => _indentInsertValuesListsParenthesisedExpression;
            set => SetProperty(ref _indentInsertValuesListsParenthesisedExpression, value);
        }

        /// <summary>
        /// Defaults to ChopAlways, while SubsequentInsertValuesListItemsBreakType below defaults to
        /// SimpleWrap.
        /// </summary>
        public BreakType SubsequentInsertColumnsListItemsBreakType
        {
            get => _subsequentInsertColumnsListItemsBreakType;
            set => SetProperty(ref _subsequentInsertColumnsListItemsBreakType, value);
        }

        public BreakType SubsequentInsertValuesListItemsBreakType
        {
            get => _subsequentInsertValuesListItemsBreakType;
            set => SetProperty(ref _subsequentInsertValuesListItemsBreakType, value);
        }

        // INTERNAL


        private bool _alignToTab;
        /// <summary>
        /// No field in this block has an initializer. Bools start false, ints 0, enums at their
        /// zero value, and the string and BeforeAndAfter fields null, until the constructor or a
        /// setter assigns them.
        /// </summary>
        private BetweenAndAlignment _betweenAndAlignment;
        private int _clauseIndentation;
        private bool _collapseCaseExpressionIfShort;
        private bool _collapseShortControlFlowStatements;
        private bool _collapseShortDmlStatements;
        private bool _collapseShortParenthesesContents;
        private bool _collapseShortSubqueries;
        private bool _createAlterIndentParenthesisedExpression;

        private ParenthesisLayout _createAlterParenthesisLayout;

        private bool _createTableBreakBeforeFirstListItem;
        private ParenthesisLayout _cteContentsParenthesisLayout;

        private bool _indentBeginEndKeywords;
        private bool _indentCteContents;
        private bool _indentCteName;
        private bool _indentDdlClauses;
        private bool _indentInsertColumnListsParenthesisedExpression;
        private bool _indentInsertValuesListsParenthesisedExpression;
        private bool _indentJoinTable;
        private bool _indentListItems;
        private bool _indentParenthesisedExpression;
        private ParenthesisLayout _insertColumnListParenthesisLayout;
        private bool _insertEmptyLineBetweenJoins;
        private ParenthesisLayout _insertValuesListParenthesisLayout;
        /// <summary>
        /// Defaults to false. It is written only through IsMigratedStyle, so changes raise
        /// PropertyChanged.
        /// </summary>
        private bool _isMigratedStyle;

        /// <summary>
        /// Null by default. Equals compares it with static object.Equals, so two null names count
        /// as equal.
        /// </summary>
        private string _name;

        private bool _newLineAfterTopRowFilter;
        private bool _newLineBeforeTopRowFilter;
        private bool _newLineForCorrelatedTableSource;
        /// <summary>
        /// Starts at 0, not CurrentOptionsVersion.
        /// </summary>
        private int _optionsVersion;

        private ParenthesisLayout _parenthesisLayout;
        private bool _placeClosingParenthesisOnNewLine;

        private bool _placeCommasBeforeListItems;

        private bool _placeJoinOnKeywordOnANewLine;
        private bool _placeJoinTableOnNewLine;
        private bool _preferBreakBeforeAsKeyword;
        private bool _preferBreakBeforeCteName;
        private bool _preferBreakBeforeInsertTable;
        private bool _preferBreakBeforeThenKeyword;
        private bool _preserveLineSpacingBetweenStatements;
        private bool _preserveLineSpacingWithinStatements;
        private bool _spaceBeforeUnits;
        private bool _spaceBetweenDataTypeAndParameters;
        private bool _spaceInsideEmptyParentheses;

        /// <summary>
        /// These four stay null only until the constructor's reflection loop replaces each one with
        /// new BeforeAndAfter(false).
        /// </summary>
        private BeforeAndAfter _spacesAroundCommas;
        private BeforeAndAfter _spacesAroundFunctionCallArguments;
        private BeforeAndAfter _spacesAroundInPredicateContents;
        private BeforeAndAfter _spacesAroundParenthesesContents;

        private bool _useGlobalListOptionsForDmlStatements;
        private bool _useObjectDefinitionCase;
        private bool _verticallyAlignAliases;
        private bool _verticallyAlignClauseItems;
        private bool _verticallyAlignColumnDefinitions;
        private bool _verticallyAlignComparisonOperators;
        private bool _verticallyAlignDataTypes;
        private bool _verticallyAlignJoinConditionWithJoinTable;
        private bool _verticallyAlignListItemComments;
        private bool _verticallyAlignListItems;

        /// <summary>
        /// Assigns every public property of this object's runtime type from optionsToCopy through
        /// the setters. The target therefore raises PropertyChanged once for each property whose
        /// value differs, and nothing for matching ones. Because optionsToCopy is read using this
        /// object's property list, it must be non-null and of this type or a subtype, or reflection
        /// throws. Name, OptionsVersion, IsEmbeddedStyle and the obsolete properties are copied
        /// along with everything else.
        /// </summary>
        public void CopyFrom(LayoutOptions optionsToCopy)
        {
            // GetProperties does not promise any particular order, so the order in which
            // PropertyChanged events fire during a copy should not be relied on.
            foreach (var property in GetType().GetProperties())
            {
                var value = property.GetValue(optionsToCopy, null);
                // This goes through the setter, so an unchanged value is filtered out by
                // SetProperty and raises no event.
                property.SetValue(this, value, null);
            }
        }

        /// <summary>
        /// MemberwiseClone copies every field directly, including the runtime type, without using
        /// the setters, so no PropertyChanged is raised. The copy is shallow: reference-type field
        /// values refer to the same objects in both instances. The event's backing delegate is
        /// copied too, so the clone starts with the source's subscribers.
        /// </summary>
        public LayoutOptions Clone()
        {
            return (LayoutOptions) MemberwiseClone();
        }

        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared setter logic. Through [CallerMemberName], the name argument is filled with the
        /// calling property's name, so each setter passes only the field and the value.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            // EqualityComparer<T>.Default returns before the assignment when the values are equal.
            // If WrapColumn is 78, setting 100 stores it and raises one "WrapColumn" event, and
            // setting 100 again does nothing.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            // The event is raised only after the field is assigned, so a handler that reads the
            // property sees the new value. The null-conditional call skips it when there are no
            // subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// A null argument gives false and the same reference gives true, before any property is
        /// read.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so a LayoutOptions and an instance of a
            // subclass are never equal, even with identical settings.
            if (obj.GetType() != GetType()) return false;
            return Equals((LayoutOptions) obj);
        }

        /// <summary>
        /// Compares the value of every public property on both instances, returning false at the
        /// first mismatch. Ints, bools and enums compare by value after boxing, and BeforeAndAfter
        /// values compare through their own Equals.
        /// </summary>
        private bool Equals(LayoutOptions other)
        {
            foreach (var property in GetType().GetProperties())
            {
                var value1 = property.GetValue(this, null);
                var value2 = property.GetValue(other, null);
                // With two arguments, this call binds to the static object.Equals(object, object),
                // because this class's own Equals overloads take one argument. Two nulls count as
                // equal, one null as unequal, and otherwise value1.Equals(value2) decides.
                if (!Equals(value1, value2)) return false;
            }
            return true;
        }

        /// <summary>
        /// Always returns 0, so the hash stays consistent with Equals even though every compared
        /// property is mutable. In hash-based collections every instance lands in the same bucket,
        /// and lookups are decided by Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
