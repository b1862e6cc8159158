/*
 * Command-line switches that the CommandLine library parses into this class. Program.Run inspects
 * them to choose one action: report a startup event, list the styles, report a style change, or
 * format SQL read from standard input. Options marked Hidden are left out of the generated help.
 */
using CommandLine;

namespace Format.Engine
{
    internal sealed class Options
    {
        /// <summary>
        /// Run does nothing unless this value matches the token it expects.
        /// </summary>
        [Option('t', "authToken", Hidden = true)]
        public string AuthToken { get; set; }

        [Option('n', "styleName",
            HelpText = "The name of the style to format with. If none specified, the default style will be used.")]
        public string StyleName { get; set; } = "Default";

        [Option("listAvailableStyles",
            HelpText = "Lists all of the available formatting styles. The first style is the default style.")]
        public bool ListAvailableStyles { get; set; }

        [Option("activeStyleChanged",
            HelpText = "Sends a FUR event to indicate that the active style has been changed.", Hidden = true)]
        public bool ActiveStyleChanged { get; set; }

        [Option("sqlpromptVersion",
            HelpText = "The version of the SQL Prompt extension that launched the formatter.", Hidden = true)]
        public string ExtensionVersion { get; set; }

        [Option("adsVersion",
            HelpText = "The version of VSCode/ADS that launched the formatter.", Hidden = true)]
        public string AdsVersion { get; set; }

        [Option("adsStarted",
            HelpText = "Sends A FUR event to indicate that ADS has been started.", Hidden = true)]
        public bool AdsStarted { get; set; }
    }
}
