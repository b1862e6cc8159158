/*
 * Adds alignment and wrap points to multi-part object names, but only when the fragment one level
 * up the fragment stack is an ad hoc table reference, the OPENDATASOURCE(...).db.schema.table
 * form. Names under any other parent get no rules. For a matching name, its token range is
 * left-aligned to the table reference. Each present name part whose first preceding non-comment
 * token is a dot then gets its own simple wrap point.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    class ObjectNameRuleProvider : IRuleProvider<SchemaObjectName>
    {
        readonly AlignmentSets _alignments;

        public ObjectNameRuleProvider(AlignmentSets alignments)
        {
            _alignments = alignments;
        }

        public void ProvideFor(SchemaObjectName fragment)
        {
            if (_alignments.FragmentStack.ParentAtPosition(1) is AdHocTableReference adHocTableReference)
            {
                AlignToTableReference(fragment, adHocTableReference);

                TryBreakOnPreceedingDot(fragment, fragment.ServerIdentifier);
                TryBreakOnPreceedingDot(fragment, fragment.DatabaseIdentifier);
                TryBreakOnPreceedingDot(fragment, fragment.SchemaIdentifier);
                TryBreakOnPreceedingDot(fragment, fragment.BaseIdentifier);
            }
        }

        void AlignToTableReference(SchemaObjectName fragment, AdHocTableReference adHocTableReference)
        {
            // The range starts at the token IfOfType yields for a preceding Dot and ends at the
            // name's last non-comment token.
            var firstToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                                 .FirstNonComment()
                                 .IfOfType(TSqlTokenType.Dot);

            _alignments.GetOrCreateAlignmentSet(new TokenRange(firstToken, fragment.GetNonWhitespaceTokensReversed().FirstNonComment()))
                       .SetRelativeAlignment(adHocTableReference, AlignmentType.LeftAligned);
        }

        void TryBreakOnPreceedingDot(SchemaObjectName fragment, Identifier identifier)
        {
            // Absent parts, such as a missing server identifier, are null and skipped by the
            // null-conditional. For OPENDATASOURCE(...).db.sch.tbl, each of db, sch and tbl can
            // add a wrap point.
            var commaToken = identifier?.GetNonWhitespaceTokensBeforeFragment()
                                       .FirstNonComment()
                                       .IfOfType(TSqlTokenType.Dot);
            if (commaToken != null)
            {
                AddFragmentWrapPoint(fragment, commaToken);
            }
        }

        void AddFragmentWrapPoint(TSqlFragment parentFragment, TSqlParserToken token)
        {
            var lastToken = parentFragment.GetNonWhitespaceTokensReversed().FirstNonComment();

            // Each wrap range spans from its dot to the last token of the whole name, not just to
            // the end of that one part.
            _alignments.GetOrCreateAlignmentSet(new TokenRange(token, lastToken))
                       .AddBreakRule(BreakType.SimpleWrap, null)
                       .BreakOn(token);
        }
    }
}
