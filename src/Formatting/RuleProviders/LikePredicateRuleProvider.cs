/*
 * Puts whitespace on both sides of the LIKE keyword in a LIKE predicate, finding it as the first
 * LIKE token after the left-hand expression.
 */
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
	internal class LikePredicateRuleProvider : IRuleProvider<LikePredicate>
	{
		private readonly AlignmentSets _alignments;

		public LikePredicateRuleProvider(AlignmentSets alignments)
		{
			_alignments = alignments;
		}

		public void ProvideFor(LikePredicate fragment)
		{
			// Searching after the left operand skips any LIKE token inside that operand.
			TSqlParserToken targetedToken = fragment.FirstExpression.GetNonWhitespaceTokensAfterFragment().FirstTokenOfType(TSqlTokenType.Like);
			_alignments.GetOrCreateAlignmentSet(targetedToken).SetWhitespace(new BeforeAndAfter(true));
		}
	}
}
