/*
 * Computes a layout record for every non-whitespace token of a T-SQL token list, then hands the
 * results to post-processing. One dictionary keyed by token is created here and shared by
 * reference with the relative aligner, the alignment factory and the post-processing helpers, so
 * each of them sees the records stored so far. Process must run before FinalAlignmentForToken is
 * asked for any token, because the dictionary is only filled there.
 */
using Format.Engine.Formatting.Alignment.PostProcessing;
using Format.Engine.Formatting.Alignment.Trie;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.Printing;
using Format.Engine.Formatting.RuleCollection;
using Format.Engine.Formatting.RuleCollection.Rules;
using JetBrains.Annotations;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Collections.Generic;
using System.Linq;

namespace Format.Engine.Formatting.Alignment
{
	[UsedImplicitly]
	internal class AlignmentProvider : IAlignmentProvider
	{
		/// <summary>
		/// Sentinel type given to the synthetic token that precedes the first real token, so the
		/// first real token is treated as starting a line.
		/// </summary>
		internal const TSqlTokenType StartOfScriptTokenType = (TSqlTokenType)int.MinValue;

		private readonly Dictionary<TSqlParserToken, CalculatedAlignment> _calculatedAlignmentsMap = new Dictionary<TSqlParserToken, CalculatedAlignment>();
		private readonly AlignmentSets _alignmentSets;
		private readonly CalculatedAlignmentFactory _factory;
		private readonly LayoutOptions _options;
		private readonly TokenColumnCalculator _tokenColumnCalculator;

		public AlignmentProvider(
			LayoutOptions options,
			AlignmentSets alignmentSets,
			IList<TSqlParserToken> tokens)
		{
			_options = options;
			_alignmentSets = alignmentSets;
			_tokenColumnCalculator = new TokenColumnCalculator(options);

			var relativeAligner = new RelativeAligner(_calculatedAlignmentsMap);

			var tokenWhitespaceSeparationRules = new TokenWhitespaceSeparationRules(options);
			_factory = new CalculatedAlignmentFactory(
				options,
				relativeAligner,
				tokenWhitespaceSeparationRules,
				alignmentSets,
				_tokenColumnCalculator,
				tokens,
				_calculatedAlignmentsMap);
		}

		public void Process(IList<TSqlParserToken> tokens)
		{
			var previousToken = new TSqlParserToken(StartOfScriptTokenType, string.Empty);

			var originalPreviousCalc = new CalculatedAlignment(previousToken);
			var spacedComments = new List<CalculatedAlignment>();

			foreach (var token in tokens)
			{
				if (token.IsOfType(TSqlTokenType.WhiteSpace))
				{
					continue;
				}
				// Each record is built from the previous non-whitespace token and that token's
				// record, which is why both are carried from one iteration to the next.
				var calc = _factory.CreateForToken(token, previousToken, originalPreviousCalc);

				var nextNonWhitespaceToken = new FakeFragment(tokens)
					.GetNonWhitespaceTokensAfterToken(token)
					.FirstNonComment();

				// A comment counts as standing alone when it starts a line (or the script) and the
				// next non-comment token is on another line or does not exist. Such comments are
				// buffered until a token that does not qualify arrives.
				var followingLinebreak = (previousToken.Line != token.Line || previousToken.TokenType == StartOfScriptTokenType)
					&& nextNonWhitespaceToken?.Line != token.Line;

				if (token.IsComment() && followingLinebreak)
				{
					spacedComments.Add(calc);
				}
				else if (spacedComments.Any())
				{
					// Buffered comments copy the column and relative alignment of the first token
					// after them, so a block of comments lines up with the code it precedes.
					foreach (var spacedComment in spacedComments)
					{
						spacedComment.ActualColumn = calc.ActualColumn;
						spacedComment.RelativelyAlignedToToken = calc.RelativelyAlignedToToken;
						spacedComment.RelativeAlignmentOffset = calc.RelativeAlignmentOffset;
					}

					spacedComments.Clear();
				}

				// The factory holds both the column calculator and the dictionary, so updating
				// them here makes this token visible when the next one is built.
				_tokenColumnCalculator.Update(calc);
				_calculatedAlignmentsMap[token] = calc;
				previousToken = token;
				originalPreviousCalc = calc;
			}

			var postProcessTokenOffsetter = new PostProcessTokenOffsetter(tokens, _calculatedAlignmentsMap);
			var postProcessChopper = new PostProcessChopper(_calculatedAlignmentsMap, _options, postProcessTokenOffsetter);
			var tabBehaviourHelper = new TabBehaviourHelper(_options);

			var postProcessor = new PostProcessor(
				_calculatedAlignmentsMap,
				_alignmentSets,
				_options,
				tokens,
				postProcessTokenOffsetter,
				postProcessChopper,
				tabBehaviourHelper);

			postProcessor.PostProcess();
		}

		public CalculatedAlignment FinalAlignmentForToken(TSqlParserToken token)
		{
			// Throws KeyNotFoundException for whitespace tokens or any token not passed to
			// Process, since those never get an entry.
			return _calculatedAlignmentsMap[token];
		}

		public bool HasTokenBeenSwapped(TSqlParserToken token, out TSqlParserToken tokenToBeSwappedWith)
		{
			// Looks up, or creates, the token's alignment set and reports true only when that set
			// names a swap partner.
			tokenToBeSwappedWith = _alignmentSets
				.GetOrCreateAlignmentSet(token)
				.SwappedWith;

			return tokenToBeSwappedWith != null;
		}
	}
}
