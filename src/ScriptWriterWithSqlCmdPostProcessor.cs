/*
 * Collects formatter output into a string. Any text emitted at the original offset of a SQLCMD
 * token is replaced with that token's original text, so SQLCMD tokens come back unchanged after
 * formatting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Format.Engine.Formatting;
using RedGate.SqlPrompt.Metadata.Engine;

namespace Format.Engine
{
    public class ScriptWriterWithSqlCmdPostProcessor : IScriptWriter
    {
        private readonly Dictionary<int, string> _offsetToOriginalSqlCmdTokenLookup;
        private readonly StringBuilder _scriptBuilder;

        public ScriptWriterWithSqlCmdPostProcessor(List<IToken> sqlCmdTokens)
        {
            _scriptBuilder = new StringBuilder();
            // Keyed by each token's start offset in the original script; ToDictionary throws if
            // two tokens share a start offset.
            _offsetToOriginalSqlCmdTokenLookup = sqlCmdTokens.ToDictionary(x => x.Start, x => x.Text);
        }

        public void Append(string tokenText, int tokenOffsetInOriginalScript)
        {
            string originalTokenText;
            // For example, if a SQLCMD token started at offset 40, whatever the formatter appends
            // with offset 40 is replaced by that token's stored text.
            if (_offsetToOriginalSqlCmdTokenLookup.TryGetValue(tokenOffsetInOriginalScript, out originalTokenText))
            {
                _scriptBuilder.Append(originalTokenText);
            }
            else
            {
                _scriptBuilder.Append(tokenText);
            }
        }

        public string GetScript()
        {
            // Returns everything appended so far, and can be called at any point.
            return _scriptBuilder.ToString();
        }
    }
}
