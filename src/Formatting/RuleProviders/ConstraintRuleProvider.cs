/*
 * Builds the layout rules (break points, relative alignments and tab indents) for T-SQL constraint
 * clauses in the ScriptDom tree, plus the equals rule for DROP clustered-constraint options. All
 * state goes through the shared AlignmentSets, whose FragmentStack parent decides the layout:
 * inline on a column, inside ALTER TABLE ... ADD, or a table-level constraint.
 * ProvideFor(ConstraintDefinition) creates the breaker named "Clause" on the constraint's
 * alignment set. The foreign key and unique/primary key handlers look that breaker up with
 * GetAlignmentSet and GetBreakerWithName and add their own break tokens to it, so the base handler
 * must run first for the same fragment. The BreakOnConstraints option picks between always
 * chopping and never breaking for the constraint breakers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    /// <summary>
    /// One provider covers every constraint kind, so the subtype handlers can share the "Clause"
    /// breaker and the CONSTRAINT-keyword alignment helpers.
    /// </summary>
    internal class ConstraintRuleProvider : IRuleProvider<ConstraintDefinition>,
                                            IRuleProvider<ForeignKeyConstraintDefinition>,
                                            IRuleProvider<DefaultConstraintDefinition>,
                                            IRuleProvider<UniqueConstraintDefinition>,
                                            IRuleProvider<CheckConstraintDefinition>,
                                            IRuleProvider<DropClusteredConstraintStateOption>

    {
        private readonly AlignmentSets _alignments;
        private readonly FragmentRuleProvider _fragmentRuleProvider;
        private readonly LayoutOptions _options;
        private readonly BreakType _constraintsBreakType;
        private readonly ParenthesisedListRuleProvider _parenthesisedColumnListRuleProvider;
        /// <summary>
        /// Configured separately from the column-list provider and used only for the WITH (...)
        /// index options of PRIMARY KEY and UNIQUE constraints.
        /// </summary>
        private readonly ParenthesisedListRuleProvider _parenthesisedOptionListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public ConstraintRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _fragmentRuleProvider = new FragmentRuleProvider(_alignments, _options);
            // When BreakOnConstraints is off, the constraint breakers never break.
            _constraintsBreakType = _options.BreakOnConstraints
                                        ? BreakType.ChopAlways
                                        : BreakType.Never;
            _parenthesisedColumnListRuleProvider =
                ParenthesisedListRuleProvider.ForConstraintColumns(_alignments, _options);
            _parenthesisedOptionListRuleProvider =
                ParenthesisedListRuleProvider.ForConstraintOptions(_alignments, _options);
            // Used only for CHECK conditions, so their parentheses are aligned but never broken.
            _parenthesisRuleProvider = ParenthesisRuleProvider.NoBreaking(_alignments, _options);
        }

        public void ProvideFor(ConstraintDefinition fragment)
        {
            _fragmentRuleProvider.ProvideFor(fragment);

            // CONSTRAINT fk_id
            if (fragment.ConstraintIdentifier != null && !IsPartOfAlterTable() && _alignments.FragmentStack.Parent is ColumnDefinition)
            {
                // Only named constraints written inline on a column outside ALTER TABLE get this
                // unnamed breaker at CONSTRAINT. The token after the name is left-aligned to
                // CONSTRAINT: in "id INT CONSTRAINT pk_id PRIMARY KEY", PRIMARY lines up under
                // CONSTRAINT.
                var constraintIdentifierBreaker = _alignments.GetOrCreateAlignmentSet(fragment)
                                           .AddBreakRule(_constraintsBreakType);
                
                var constraintToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Constraint);
                constraintIdentifierBreaker.BreakOn(constraintToken);
                var constraintNameToken = fragment.ConstraintIdentifier.GetNonWhitespaceTokensAfterFragment()
                                          .FirstNonComment();
                _alignments.GetOrCreateAlignmentSet(constraintNameToken)
                                           .SetRelativeAlignment(constraintToken, AlignmentType.LeftAligned);
            }

            // This breaker gets no break tokens here; the foreign key and unique handlers add them
            // later through its "Clause" name.
            _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(_constraintsBreakType, "Clause");
        }

        public void ProvideFor(ForeignKeyConstraintDefinition fragment)
        {
            // A ForeignKeyConstraintDefinition is itself a ConstraintDefinition, so this lookup
            // throws if none is on the stack. GetAlignmentSet expects the set that the base
            // handler already created.
            var constraintDefinition = (ConstraintDefinition)_alignments.FragmentStack.FirstOfTypeOrThrow(typeof(ConstraintDefinition));
            var clauseBreaker = _alignments.GetAlignmentSet(constraintDefinition).GetBreakerWithName("Clause");

            var foreignKeyToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Foreign);
            var referencesToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.References);
            // Inline column syntax may omit FOREIGN KEY ("REFERENCES t(id)"), and then REFERENCES
            // is the leading token that breaks and anchors the column lists.
            var firstToken = foreignKeyToken ?? referencesToken;
            clauseBreaker.BreakOn(firstToken);

            // if a FK constraint which has been given a constraint identifier
            if (!(_alignments.FragmentStack.Parent is ColumnDefinition) && fragment.ConstraintIdentifier != null)
            {
                // A named table-level key also breaks before REFERENCES, so FOREIGN KEY (...) and
                // REFERENCES ... sit on separate lines, both aligned to CONSTRAINT.
                clauseBreaker.BreakOn(referencesToken);
                AlignTokensToAssociatedConstraint(fragment, foreignKeyToken, referencesToken);
            }

            DoCommonIndentation(fragment);

            if (fragment.Columns.Any())
            {
                _parenthesisedColumnListRuleProvider.AlignListTo(fragment.Columns, firstToken);
            }

            if (fragment.ReferencedTableColumns.Any())
            {
                // Both column lists align to the same leading token rather than to their own
                // keyword.
                _parenthesisedColumnListRuleProvider.AlignListTo(fragment.ReferencedTableColumns, firstToken);

                BreakFirstColumnIfThereAreLineBreaks(fragment.ReferencedTableColumns.AsFragments());
            }
        }

        public void ProvideFor(DefaultConstraintDefinition fragment)
        {
            var defaultToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Default);

            // Has no effect on an unnamed DEFAULT, because the helper returns when the fragment
            // has no CONSTRAINT token.
            AlignTokensToAssociatedConstraint(fragment, defaultToken);

            // break rule will fallback to clauses break
            _alignments.GetOrCreateAlignmentSet(fragment)
                                       .AddBreakRule(_constraintsBreakType)
                                       .BreakOn(defaultToken);

            DoCommonIndentation(fragment);
            
            if (fragment.WithValues)
            {
                // WITH VALUES and a ROWGUIDCOL that directly follows the constraint get the same
                // whitespace setting on their own alignment sets.
                var withToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                _alignments.GetOrCreateAlignmentSet(withToken)
                           .SetWhitespace(0, true, false, false);
            }
            
            // Only the first non-comment token after the constraint is checked; any other token
            // type yields null and the whitespace step is skipped.
            var rowGuidColumnToken = fragment.GetNonWhitespaceTokensAfterFragment().FirstNonComment().IfOfType(TSqlTokenType.RowGuidColumn);
            if (rowGuidColumnToken != null)
            {
                _alignments.GetOrCreateAlignmentSet(rowGuidColumnToken)
                    .SetWhitespace(0, true, false, false);
            }
        }

        private bool IsPartOfAlterTable()
        {
            // True when any ancestor on the fragment stack, not just the direct parent, is an
            // ALTER TABLE ... ADD statement.
            return _alignments.FragmentStack.HasParentOfType<AlterTableAddTableElementStatement>();
        }

        public void ProvideFor(UniqueConstraintDefinition fragment)
        {
            var constraintDefinition = (ConstraintDefinition)_alignments.FragmentStack.FirstOfTypeOrThrow(typeof(ConstraintDefinition));
            var clauseBreaker = _alignments.GetAlignmentSet(constraintDefinition).GetBreakerWithName("Clause");
            var alterParent = _alignments.FragmentStack.FirstOfType<AlterTableAddTableElementStatement>();
            bool hasColumnDefinitionParent = _alignments.FragmentStack.Parent is ColumnDefinition;
            bool isAlter = alterParent != null;
            bool isNamedConstraint = fragment.ConstraintIdentifier != null;

            DoCommonIndentation(fragment);

            var constraintToken = fragment.GetNonWhitespaceTokens()
                .FirstTokenOfType(TSqlTokenType.Primary, TSqlTokenType.Unique);

            var constraintTokenAlignment = _alignments.GetOrCreateAlignmentSet(constraintToken);

            // An inline PRIMARY KEY with no column list is left unbroken. UNIQUE, or a key with a
            // column list, breaks before its keyword and is indented one tab. "id INT PRIMARY KEY"
            // gives IsPrimaryKey true and no columns, so the condition is false.
            if (!fragment.IsPrimaryKey || fragment.Columns.Any())
            {
                clauseBreaker.BreakOn(constraintToken);
                constraintTokenAlignment.IndentByTab(_options);
            }

            // This is the CONSTRAINT keyword before the name. It is null when the constraint is
            // unnamed or when the preceding token is not CONSTRAINT.
            var constraintNameToken = fragment.ConstraintIdentifier?
                .GetNonWhitespaceTokensBeforeFragment()
                                      .FirstNonComment()
                                      .IfOfType(TSqlTokenType.Constraint);

            // Column parent takes precedence over ALTER, then over a named table-level constraint;
            // an unnamed table-level constraint in CREATE TABLE gets no relative alignment here.
            if (hasColumnDefinitionParent)
            {
                // This is the first token of the column definition, so the keyword aligns under
                // the column name.
                var parentColumnToken = _alignments.FragmentStack.Parent.GetNonWhitespaceTokens().FirstNonComment();
                constraintTokenAlignment.SetRelativeAlignment(parentColumnToken, AlignmentType.LeftAligned);

                // create a hanging indent if we would be jammed together
                if (!fragment.Columns.Any())
                {
                    constraintTokenAlignment.IndentByTab(_options);
                }
            }
            else if (isAlter)
            {
                var firstToken = alterParent.GetNonWhitespaceTokens().FirstNonComment();
                constraintTokenAlignment.SetRelativeAlignment(firstToken, AlignmentType.LeftAligned);
            }
            else if (isNamedConstraint)
            {
                constraintTokenAlignment.SetRelativeAlignment(constraintNameToken, AlignmentType.LeftAligned);
                constraintTokenAlignment.IndentByTab(_options);
            }

            if (fragment.Columns.Any())
            {
                var targetToken = constraintToken;
                // With BreakOnConstraints off the "Clause" breaker never breaks, so the column
                // list is anchored to CONSTRAINT instead of PRIMARY/UNIQUE.
                if (isNamedConstraint && !_options.BreakOnConstraints)
                {
                    targetToken = constraintNameToken;
                }
                _parenthesisedColumnListRuleProvider.AlignListTo(fragment.Columns, targetToken);
                BreakFirstColumnIfThereAreLineBreaks(fragment.Columns.AsFragments());
            }

            if (fragment.IndexOptions.Any())
            {
                var firstOptionToken =
                    fragment.IndexOptions.GetNonWhitespaceTokensBeforeFragment().FirstTokenOfType(TSqlTokenType.With);
                clauseBreaker.BreakOn(firstOptionToken);
                // The range runs from WITH to the last token of the last option and is aligned as
                // one block to PRIMARY/UNIQUE.
                var allOptionsRange = new TokenRange(firstOptionToken, fragment.IndexOptions.GetNonWhitespaceTokensReversed().FirstOrDefault());

                _alignments.GetOrCreateAlignmentSet(allOptionsRange)
                    .SetRelativeAlignment(constraintToken, AlignmentType.LeftAligned);

                if (ShouldAlignIndexOption(fragment))
                {
                    _parenthesisedOptionListRuleProvider.AlignListTo(fragment.IndexOptions, constraintToken);
                }
            }
        }

        /// <summary>
        /// Returns false only when the sole option is FILLFACTOR and the token just before the
        /// constraint is not a comma; every other case aligns the option list.
        /// </summary>
        private static bool ShouldAlignIndexOption(UniqueConstraintDefinition fragment)
        {
            // Prevent the weird case of fill factors being sent to the unknown index option alignment rule
            bool onlyHasFillFactor = fragment.IndexOptions.Count == 1 &&
                                     fragment.IndexOptions[0].OptionKind == IndexOptionKind.FillFactor;
            bool notInCreateTable =
                fragment.GetNonWhitespaceTokensBeforeFragment().First().TokenType != TSqlTokenType.Comma;
            if (onlyHasFillFactor && notInCreateTable)
            {
                return false;
            }

            return true;
        }

        private void BreakFirstColumnIfThereAreLineBreaks(IList<TSqlFragment> columns)
        {
            // This avoids mimicking the normal behaviour of lots of columns on one line
            var allColumnsRange = TokenRange.CreateFromFragments(columns);
            // The limit is the column count, and the break point is the first column's token, so
            // when the list chops, the first column also moves to its own line.
            _alignments.GetOrCreateAlignmentSet(allColumnsRange).AddBreakRule(BreakType.ChopIfLongOrMultipleLines, null, columns.Count)
                .BreakOn(columns.GetNonWhitespaceTokens().FirstOrDefault());
        }

        /// <summary>
        /// Applies only to named constraints inline on a column outside ALTER TABLE: the constraint
        /// is left-aligned to the column definition and indented one tab.
        /// </summary>
        private void DoCommonIndentation(ConstraintDefinition fragment)
        {
            var hasConstraintIdentifier = fragment.ConstraintIdentifier != null;
            var isColumnDefinitionChild = _alignments.FragmentStack.Parent is ColumnDefinition;
            var isAlterChild = _alignments.FragmentStack.HasParentOfType<AlterTableAddTableElementStatement>();
            if (hasConstraintIdentifier && isColumnDefinitionChild && !isAlterChild)
            {
                // indent off the column definition so the columns don't float around
                var alignmentSet = _alignments.GetOrCreateAlignmentSet(fragment);
                alignmentSet.SetRelativeAlignment(_alignments.FragmentStack.Parent, AlignmentType.LeftAligned);
                alignmentSet.IndentByTab(_options);
            }
        }

        public void ProvideFor(CheckConstraintDefinition fragment)
        {
            // Whichever of CONSTRAINT or CHECK comes first anchors the condition, so a named check
            // aligns to CONSTRAINT.
            var checkToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Constraint, TSqlTokenType.Check);
            if (fragment.CheckCondition is BooleanParenthesisExpression)
            {
                // For an already-parenthesised condition such as CHECK ((a > 0)), the outer
                // parentheses span is passed explicitly as the pair to align.
                var unnecessaryParenStart = fragment.CheckCondition.SurroundingParentheses().Start;
                var unnecessaryParenEnd = fragment.CheckCondition.ContainingParentheses().End;
                _parenthesisRuleProvider.AlignTo(unnecessaryParenStart, unnecessaryParenEnd, fragment.CheckCondition, checkToken);
            }
            else
            {
                // Otherwise the condition's own parentheses are aligned to the anchor token
                // without breaking.
                _parenthesisRuleProvider.AlignTo(fragment.CheckCondition, checkToken);
            }
        }

        public void ProvideFor(DropClusteredConstraintStateOption fragment)
        {
            // Only the equals rule is needed, for an option written as name = value.
            _alignments.AddRuleForEquals(fragment, _options);
        }

        /// <summary>
        /// Does nothing when the fragment has no CONSTRAINT token. Otherwise each token is
        /// left-aligned to that keyword and indented one tab unless inside ALTER TABLE ... ADD.
        /// </summary>
        private void AlignTokensToAssociatedConstraint(TSqlFragment fragment, params TSqlParserToken[] tokens)
        {
            var firstConstraintIdentifierToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Constraint);

            if (firstConstraintIdentifierToken == null)
            {
                return;
            }

            foreach (var token in tokens)
            {
                var tokenAlignmentsSet = _alignments.GetOrCreateAlignmentSet(token);
                tokenAlignmentsSet.SetRelativeAlignment(firstConstraintIdentifierToken, AlignmentType.LeftAligned);

                if (!IsPartOfAlterTable())
                {
                    tokenAlignmentsSet.IndentByTab(_options);
                }
            }
        }
    }
}
