/*
 * Sets the layout rules for one T-SQL column definition. It first collects the parts of the column
 * that may move to their own line: constraints, encryption, the computed expression and the
 * default. It also collects keyword-only parts (FILESTREAM, SPARSE, COLUMN_SET, NOT FOR
 * REPLICATION and the MASKED clause), each wrapped as a token-range fragment. A single simple-wrap
 * break rule on the column's alignment set then gets a break point before most of these parts.
 * Each part also gets its own alignment set, left-aligned to the column and tab-indented.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class ColumnDefinitionRuleProvider : IRuleProvider<ColumnDefinition>
    {
        private readonly AlignmentSets _alignments;
        private readonly LayoutOptions _options;
        /// <summary>
        /// Built without line breaking, and used only to align the masking function's parentheses
        /// to the MASKED keyword.
        /// </summary>
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;
        
        public ColumnDefinitionRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            _options = options;
            _parenthesisRuleProvider = ParenthesisRuleProvider.NoBreaking(_alignments, _options);
        }
        
        public void ProvideFor(ColumnDefinition fragment)
        {
            // Parts are kept in the order found, which is the order their break points and
            // alignment sets are registered below.
            List<TSqlFragment> lineBreakingFragments = new List<TSqlFragment>();
            
            if (fragment.Constraints.Any())
            {
                lineBreakingFragments.AddRange(fragment.Constraints);
            }
            
            if (fragment.StorageOptions is not null)
            {
                if (fragment.StorageOptions.IsFileStream)
                {
                    // The keyword is taken from the column's own tokens and wrapped as a one-token
                    // fragment, so it can carry break and alignment rules like a real child
                    // fragment.
                    TSqlParserToken fileStreamToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("FILESTREAM");
                    lineBreakingFragments.Add(new TokenRange(fileStreamToken, fileStreamToken).AsFakeFragment(fragment.ScriptTokenStream));
                }
                // Only these two options add a part; any other sparse value adds nothing.
                switch (fragment.StorageOptions.SparseOption)
                {
                    case SparseColumnOption.Sparse:
                    {
                        TSqlParserToken sparseToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("SPARSE");
                        lineBreakingFragments.Add(new TokenRange(sparseToken, sparseToken).AsFakeFragment(fragment.ScriptTokenStream));
                        break;
                    }
                    case SparseColumnOption.ColumnSetForAllSparseColumns:
                    {
                        // Only the COLUMN_SET token is wrapped, so the range covers that single
                        // word and not the rest of the column-set clause.
                        TSqlParserToken columnSetToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("COLUMN_SET");
                        lineBreakingFragments.Add(new TokenRange(columnSetToken, columnSetToken).AsFakeFragment(fragment.ScriptTokenStream));
                        break;
                    }
                }
            }
            
            if (fragment.Encryption is not null)
            {
                lineBreakingFragments.Add(fragment.Encryption);
            }
            
            if (fragment.ComputedColumnExpression is not null)
            {
                lineBreakingFragments.Add(fragment.ComputedColumnExpression);
            }
            
            if (fragment.DefaultConstraint is not null)
            {
                lineBreakingFragments.Add(fragment.DefaultConstraint);
            }
            
            if (fragment.IdentityOptions is not null && fragment.IdentityOptions.IsIdentityNotForReplication)
            {
                // The range runs from the nearest NOT before the first REPLICATION to that
                // REPLICATION, so an earlier NOT, such as in NOT NULL, is skipped.
                TSqlParserToken replicationToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Replication);
                TSqlParserToken notToken = fragment.GetNonWhitespaceTokensBeforeToken(replicationToken).FirstTokenOfType(TSqlTokenType.Not);
                lineBreakingFragments.Add(new TokenRange(notToken, replicationToken).AsFakeFragment(fragment.ScriptTokenStream));
            }
            
            if (fragment.IsMasked)
            {
                TSqlParserToken maskedToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken("MASKED");
                // The range ends at the first closing parenthesis after MASKED, which is taken as
                // the end of the masking clause.
                TSqlParserToken lastMaskedToken = fragment.GetNonWhitespaceTokensAfterToken(maskedToken).FirstTokenOfType(TSqlTokenType.RightParenthesis);
                TSqlFragment maskedFragment = new TokenRange(maskedToken, lastMaskedToken).AsFakeFragment(fragment.ScriptTokenStream);
                lineBreakingFragments.Add(maskedFragment);
                _parenthesisRuleProvider.AlignTo(fragment.MaskingFunction, maskedToken);
                // Applies the options' equals-sign rule to the whole masked range, so the
                // assignment inside its parentheses is spaced like other equals signs.
                _alignments.AddRuleForEquals(maskedFragment, _options);
            }
            
            // With nothing collected, no break rule and no alignment set are created for the
            // column.
            if (lineBreakingFragments.Any())
            {
                // One break rule is shared by all parts, so they wrap as a group under the column.
                BreakRule breakRule = _alignments.GetOrCreateAlignmentSet(fragment).AddBreakRule(BreakType.SimpleWrap);
                foreach (var lineBreakingFragment in lineBreakingFragments)
                {
                    // Nullability, UNIQUE and FOREIGN KEY constraints get no break point. They
                    // still get the alignment set below, so if they end up on a new line they line
                    // up with the other parts.
                    if (ShouldBreakOnConstraint(lineBreakingFragment))
                    {
                        // The break goes before the first non-comment token, so a leading comment
                        // inside the part does not decide where the line breaks.
                        breakRule.BreakOn(lineBreakingFragment.GetNonWhitespaceTokens().FirstNonComment());
                    }
                    AlignmentSet lineBreakingAlignmentSet = _alignments.GetOrCreateAlignmentSet(lineBreakingFragment);
                    lineBreakingAlignmentSet.SetRelativeAlignment(fragment, AlignmentType.LeftAligned);
                    lineBreakingAlignmentSet.IndentByTab(_options);
                    lineBreakingAlignmentSet.SetWhitespace(0);
                }
            }
        }
        
        /// <summary>
        /// Returns false for NULL or NOT NULL, UNIQUE and FOREIGN KEY constraint definitions and
        /// true for every other fragment. That includes the wrapped token ranges and the other
        /// constraint types.
        /// </summary>
        private static bool ShouldBreakOnConstraint(TSqlFragment constraint)
        {
            switch (constraint)
            {
                case NullableConstraintDefinition _:
                    return false;
                case UniqueConstraintDefinition _:
                case ForeignKeyConstraintDefinition _:
                    return false;
                default:
                    return true;
            }
        }
    }
}
