/*
 * Holds either a formatted script with no errors, or error messages with FormattedScript left
 * null; Success is true exactly when Errors is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Format.Engine
{
    internal sealed class FormatResult
    {
        /// <summary>
        /// Errors is enumerated on each read, so a lazy sequence passed to the error constructor is
        /// evaluated again every time.
        /// </summary>
        public bool Success => !Errors.Any();
        public string FormattedScript { get; }
        public IEnumerable<string> Errors { get; }

        public FormatResult(string formattedScript)
        {
            FormattedScript = formattedScript;
            Errors = Enumerable.Empty<string>();
        }

        public FormatResult(IEnumerable<string> errors)
        {
            Errors = errors;
        }
    }
}
