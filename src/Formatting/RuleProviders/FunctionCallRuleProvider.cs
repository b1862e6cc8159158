/*
 * Lays out calls that look like functions: plain and method-style function calls, table-valued
 * function references, CONVERT, COALESCE and RAISERROR. Each ProvideFor builds its own parameter
 * list and finds the token the arguments should line up with, usually the function keyword or
 * name. It then hands both to FormatParameters. That method either sets up a parenthesised
 * argument list or, when there are no arguments, only spaces the empty parentheses. All rules go
 * into the shared AlignmentSets passed in at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.RuleProviders.Common;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal class FunctionCallRuleProvider : IRuleProvider<FunctionCall>, IRuleProvider<SchemaObjectFunctionTableReference>, 
        IRuleProvider<ConvertCall>, IRuleProvider<RaiseErrorStatement>, IRuleProvider<CoalesceExpression>
    {
        private readonly AlignmentSets _alignments;
        private readonly ParenthesisedListRuleProvider _parenthesisedListRuleProvider;
        private readonly ParenthesisRuleProvider _parenthesisRuleProvider;

        public FunctionCallRuleProvider(AlignmentSets alignments, LayoutOptions options)
        {
            _alignments = alignments;
            // One parenthesis provider is shared, so calls with arguments and calls with empty
            // parentheses get the same parenthesis spacing.
            _parenthesisRuleProvider = ParenthesisRuleProvider.FunctionCall(_alignments, options);
            _parenthesisedListRuleProvider = new ParenthesisedListRuleProvider(_alignments, options, ListRuleProvider.FunctionCall(_alignments, options), _parenthesisRuleProvider);
        }

        public void ProvideFor(FunctionCall fragment)
        {
            var functionNameToken = fragment.FunctionName.GetNonWhitespaceTokens().FirstNonComment();
            if (fragment.CallTarget != null)
            {
                // For a call with a target, such as x.value(...) or geography::Point(...), this
                // finds the dot or double colon just before the function name. The range from that
                // token to the call's last token is then aligned left against the call target.
                var tokenBeforeCallTarget = fragment.FunctionName.GetNonWhitespaceTokensBeforeFragment().FirstNonComment().IfOfType(TSqlTokenType.Dot, TSqlTokenType.DoubleColon);
                var firstTokenAfterCallTarget = fragment.GetNonWhitespaceTokensReversed().FirstNonComment();
                var startEnd = new TokenRange(tokenBeforeCallTarget, firstTokenAfterCallTarget);
                _alignments.GetOrCreateAlignmentSet(startEnd).SetRelativeAlignment(fragment.CallTarget, AlignmentType.LeftAligned);
                if (fragment.CallTarget is MultiPartIdentifierCallTarget)
                {
                    // The anchor moves from the function name back to the call's first token, so
                    // arguments of dbo.fn(...) align with the start of "dbo" and not with "fn".
                    functionNameToken = fragment.GetNonWhitespaceTokens().FirstNonComment();
                    // Can only override the function name when the call target is a multipart identifier, otherwise the code is a syntax error
                }
            }
            FormatParameters(fragment, fragment.Parameters.AsFragments(), functionNameToken);
        }

        public void ProvideFor(SchemaObjectFunctionTableReference fragment)
        {
            // A table-valued function may be schema-qualified, so the first identifier token is
            // used as the anchor rather than the function name itself.
            var functionNameToken = fragment.GetNonWhitespaceTokens().FirstIdentifierToken();
            FormatParameters(fragment, fragment.Parameters.AsFragments(), functionNameToken);

            if (fragment.Alias != null)
            {
                // Bug in DOM: Alias is defined in TableReferenceWithAliasAndColumns, but the parser sets it in SchemaObjectFunctionTableReference and in FullTextTableReference. FullTextTableReference requires alias to be, so it's redefined as 'new' in that class.
                _alignments.GetOrCreateAlignmentSet(fragment.Alias).SetWhitespace(0, true, false, false);
            }
        }

        public void ProvideFor(ConvertCall fragment)
        {
            // CONVERT's operands come out of the DOM as separate properties, not as a list. They
            // are put back into source order: type, value, then the optional style. For example,
            // CONVERT(int, @x, 1) yields three parameters.
            var parameters = new List<TSqlFragment>() { fragment.DataType, fragment.Parameter };
            if (fragment.Style != null) parameters.Add(fragment.Style);

            var functionNameToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Convert);

            FormatParameters(fragment, parameters, functionNameToken);
        }

        public void ProvideFor(CoalesceExpression fragment)
        {
            var functionNameToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Coalesce);
            FormatParameters(fragment, fragment.Expressions.AsFragments(), functionNameToken);
        }

        public void ProvideFor(RaiseErrorStatement fragment)
        {
            // The first three RAISERROR arguments are always added. Substitution arguments follow
            // when OptionalParameters is not null.
            var parameters = new List<TSqlFragment> { fragment.FirstParameter, fragment.SecondParameter, fragment.ThirdParameter };
            if (fragment.OptionalParameters != null) parameters.AddRange(fragment.OptionalParameters);
            if (fragment.RaiseErrorOptions != RaiseErrorOptions.None)
            {
                // The WITH token is looked up only when options such as LOG or NOWAIT are present.
                // That keeps a lookup for a missing WITH from reaching SetWhitespace.
                var firstOption = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.With);
                _alignments.GetOrCreateAlignmentSet(firstOption).SetWhitespace(0, true, false, false);
            }

            var functionNameToken = fragment.GetNonWhitespaceTokens().FirstTokenOfType(TSqlTokenType.Raiserror);
            FormatParameters(fragment, parameters, functionNameToken);
        }

        private void FormatParameters(TSqlFragment fragment, IList<TSqlFragment> parameters, TSqlParserToken functionNameToken)
        {
            if (parameters.Any())
            {
                // The parentheses around the arguments get an offset, which applies only if the
                // list ends up broken.
                _alignments.GetOrCreateAlignmentSet(parameters.SurroundingParentheses()).SetOffsetIfBroken();

                // A chop rule is added only when there are at least two arguments. COALESCE(@a)
                // gets no rule, while CONVERT(int, @x) gets one spanning from the function name to
                // the end of the arguments, breaking first before "int".
                if (parameters.Count > 1)
                {
                    _alignments.GetOrCreateAlignmentSet(parameters.AsFakeFragmentWithStart(functionNameToken)).AddBreakRule(BreakType.ChopIfLong)
                        .BreakOn(parameters.GetNonWhitespaceTokens().FirstNonComment());
                }

                _parenthesisedListRuleProvider.AlignListTo(parameters, functionNameToken);
            }
            else // Apply parentheses spacing when the function does not have parameters
            {
                // With no arguments, as in GETDATE(), the first parentheses after the name are
                // found. They are spaced with an empty list, so only the "()" pair is affected.
                var startEnd = fragment.FirstParenthesesAfterToken(functionNameToken);
                _parenthesisRuleProvider.AlignTo(startEnd.Start, startEnd.End, new List<TSqlFragment>(), fragment, functionNameToken);
            }
        }
    }
}
