/*
 * Turns a token's CalculatedAlignment into the column where it is printed, counting from where the
 * previous token's text ended. The class keeps state: Update must be called with each alignment in
 * output order, since GetActualColumn measures from the last alignment passed to it.
 */
using System;
using Format.Engine.Formatting.Helpers;
using Format.Engine.Formatting.Options;
using Format.Engine.Formatting.Printing;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Alignment
{
	internal class TokenColumnCalculator
	{
		private readonly LayoutOptions _options;
		private readonly TabBehaviourHelper _tabBehaviourHelper;
		private readonly TokenWhitespaceSeparationRules _whitespaceSeparationRules;
		private CalculatedAlignment _previousAlignment;
		private TSqlParserToken _previousToken;

		public TokenColumnCalculator(LayoutOptions options)
		{
			_options = options;
			_whitespaceSeparationRules = new TokenWhitespaceSeparationRules(_options);
			_tabBehaviourHelper = new TabBehaviourHelper(_options);
			_previousAlignment = new CalculatedAlignment(new TSqlParserToken(TSqlTokenType.None, string.Empty));
		}

		/// <summary>
		/// The column after the previous token resets to 0 on a line break; otherwise it rises by
		/// one for a space, and only once even if both sides ask for one. Alignment.Column then
		/// acts as a minimum, tab stops move to the next tab, and with OnlyTabs a token starting a
		/// line snaps back to the previous tab column. SpaceBefore may be set on the alignment as a
		/// side effect.
		/// </summary>
		public int GetActualColumn(CalculatedAlignment alignment)
		{
			var column = GetColumn(alignment);
			var linesBefore = alignment.LinesBefore;
			if (_whitespaceSeparationRules.ShouldHaveNewLineBetween(_previousToken, alignment.Token))
			{
				linesBefore = Math.Max(linesBefore, 1);
			}
			if (_whitespaceSeparationRules.ShouldHaveSpaceBetween(_previousToken, alignment.Token))
			{
				alignment.SpaceBefore = true;
			}
			var spaceNeededBefore = alignment.SpaceBefore;
			if (linesBefore > 0)
			{
				column = 0;
			}
			else if ((_previousAlignment.SpaceAfter) || spaceNeededBefore)
			{
				column += 1;
			}
			column = Math.Max(column, alignment.Column);
			if (alignment.TabStop && _options.AlignToTab && !_tabBehaviourHelper.IsColumnAtTab(column - 1))
			{
				column = _tabBehaviourHelper.NextTabColumnOrSelf(column);
			}
			if ((_options.SpacesOrTabs == TabBehaviour.OnlyTabs) && (alignment.LinesBefore > 0))
			{
				column = _tabBehaviourHelper.PreviousTabColumn(column);
			}
			return column;
		}

		public void Update(CalculatedAlignment alignment)
		{
			_previousAlignment = alignment;
			_previousToken = alignment.Token;
		}

		private int GetColumn(CalculatedAlignment alignment)
		{
			if (alignment.Token.TokenType == TSqlTokenType.EndOfFile)
			{
				return 0;
			}
			// When the previous token's text contains a line break, counting restarts from its
			// last line; otherwise its width is measured from its own starting column, which
			// TrueTextLength takes into account.
			var lastNewLineIndex = _previousAlignment.Token.Text.IndexOfLastLine();
			if (lastNewLineIndex >= 0)
			{
				return _previousAlignment.Token.Text
					.TrueTextLength(column: 0, layoutOptions: _options, fromIndex: lastNewLineIndex);
			}
			return _previousAlignment.ActualColumn + _previousAlignment.Token.Text
					.TrueTextLength(_previousAlignment.ActualColumn, _options);
		}
	}
}
