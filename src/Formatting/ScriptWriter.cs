/*
 * Collects formatted token text into one string in call order and ignores each token's original
 * offset; GetScript returns everything appended so far.
 */
using System.Text;

namespace Format.Engine.Formatting
{
    public class ScriptWriter : IScriptWriter
    {
        private readonly StringBuilder _script;

        public ScriptWriter()
        {
            _script = new StringBuilder();
        }

        public void Append(string tokenText, int tokenOffsetInOriginalScript)
        {
            _script.Append(tokenText);
        }

        public string GetScript()
        {
            return _script.ToString();
        }
    }
}
