/*
 * Data holder for a collapse rule: a character count and a parenthesis-contents flag fixed at
 * construction, plus settable Performed and ShouldCollapse flags.
 */
namespace Format.Engine.Formatting.RuleCollection.Rules
{
    class CollapseIfShortRule
    {
        public bool Performed { get; set; }
        public int CharacterCount { get; }
        public bool ShouldCollapse { get; set; }
        public bool IsCollapseParenthesisContents { get; }

        public CollapseIfShortRule(int characterCount, bool isCollapseParenthesisContents)
        {
            IsCollapseParenthesisContents = isCollapseParenthesisContents;
            CharacterCount = characterCount;
        }
    }
}
