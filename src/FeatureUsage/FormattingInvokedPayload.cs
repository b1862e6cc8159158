/*
 * Builds the usage report for one formatting run. The constructor stores the active style name,
 * the duration, the script size and the format-action settings. ToDictionary then turns them into
 * a string-keyed dictionary whose last entry is a nested dictionary of per-action settings. A
 * style name not found in FormattingConstants.BuiltInStyleNames is stored as "Custom" instead.
 */
using System.Collections.Generic;
using System.Linq;
using RedGate.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using RedGate.SQLPrompt.UsageReporting.UsageData.Reporting;
using RedGate.SqlPrompt.Metadata.Options;
using JetBrains.Annotations;

namespace Format.Engine.FeatureUsage
{
    public sealed class FormattingInvokedPayload : IFeatureReportingPayload
    {
        public FormattingInvokedPayload(string activeStyleName,
                                        double duration, int scriptSize,
                                        IFormatActions formatActions)
        {
            // Only built-in names reach the report; any other name, for example "MyStyle", is
            // replaced by "Custom" before it is stored.
            if (!FormattingConstants.BuiltInStyleNames.Contains(activeStyleName))
                activeStyleName = "Custom";

            _activeStyleName = activeStyleName;
            _duration = duration;
            _scriptSize = scriptSize;
            _formatActions = formatActions;
        }

        private readonly string _activeStyleName;
        private readonly double _duration;
        private readonly int _scriptSize;

        [NotNull]
        private readonly IFormatActions _formatActions;

        public IDictionary<string, object> ToDictionary()
        {
            // Keys are fixed snake_case strings, while values keep their own types (string, the
            // FormatForReporting result, int and a nested dictionary), so the dictionary is typed
            // as object.
            return new Dictionary<string, object>
                   {
                           {"style", _activeStyleName},
                           {"duration_seconds", _duration.FormatForReporting()},
                           {"script_size_bytes", _scriptSize},
                           {"enabled_formatting_actions", GetFormattingOptions()}
                   };
        }

        /// <summary>
        /// Each action setting is rendered with ToString(), so the nested dictionary holds strings
        /// under fixed keys rather than typed values.
        /// </summary>
        private Dictionary<string, string> GetFormattingOptions()
        {
            return new Dictionary<string, string>
                   {
                           {"n_unicode_strings", _formatActions.FormatActionNUnicodeStrings.ToString()},
                           {"expand_wildcards", _formatActions.FormatActionExpandWildCards.ToString()},
                           {"qualify_object_names", _formatActions.FormatActionQualifyObjectNames.ToString()},
                           {"insert_semicolons", _formatActions.FormatActionInsertSemicolons.ToString()},
                           {"normalise_column_aliases", _formatActions.FormatActionNormaliseColumnAlias.ToString()},
                           {"remove_square_brackets", _formatActions.FormatActionRemoveSquareBrackets.ToString()},
                           {"add_remove_as_from_table_alias", _formatActions.FormatActionAddRemoveAsFromTableAlias.ToString()},
                           {"apply_casing", _formatActions.FormatActionApplyCasing.ToString()}
                   };
        }
    }
}
