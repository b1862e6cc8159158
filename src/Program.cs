/*
 * Command-line entry point. Main sets the host environment, parses the arguments into Options and
 * passes them to Run. Run performs exactly one action: it reports a usage event, lists style
 * names, or formats SQL read from standard input and writes the result to standard output. Any
 * exception is written to standard error and turns into exit code 1. Usage reports are flushed
 * whether or not the action failed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using CommandLine;
using Format.Engine.FeatureUsage;
using RedGate.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using RedGate.SQLPrompt.UsageReporting.UsageData.FeatureUsage.Payloads;
using RedGate.SQLPrompt.UsageReporting.UsageData.Reporting;
using RedGate.SqlPrompt.Metadata.Options;

namespace Format.Engine
{
    internal static class Program
    {
        /// <summary>
        /// Process exit codes returned by Main.
        /// </summary>
        private const int Success = 0;
        private const int Error = 1;

        internal static int Main(string[] args)
        {
            try
            {
                // After a fixed cut-off the program refuses to run; the message reaches standard
                // error through the catch below, and the exit code is Error.
                if (DateTime.Now > new DateTime(2020, 3, 5))
                {
                    throw new Exception("This version of SQL Prompt in ADS has expired.");
                }

                FeatureUsageEventTypeFactory.SetHostEnvironment(HostEnvironment.ADS);
                // If parsing fails, WithParsed skips Run and Main still returns Success; the
                // default parser prints its own help text.
                Parser.Default.ParseArguments<Options>(args).WithParsed(Run);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return Error;
            }
            finally
            {
                // Runs on both success and error, so any report queued by Run is sent before the
                // process exits.
                UsageReportingService.Flush();
            }

            return Success;
        }

        private static void Run(Options options)
        {
            // Any other token makes Run return silently, and Main still exits with Success.
            if (options.AuthToken != "AUTH_TOKEN_PLACEHOLDER")
            {
                return;
            }

            // The flags are checked in this order, so when several are set only the first counts;
            // formatting runs only when none is set.
            if (options.AdsStarted)
            {
                AdsStarted(options.AdsVersion, options.ExtensionVersion);
                return;
            }
            else if (options.ListAvailableStyles)
            {
                ListAvailableStyles();
                return;
            }
            else if (options.ActiveStyleChanged)
            {
                ActiveStyleChanged(options.StyleName);
                return;
            }

            // Reads standard input to its end, so the caller must close the stream before any
            // output appears.
            FormatSql(Console.In.ReadToEnd(), options.StyleName);
        }

        private static void AdsStarted(string adsVersion, string extensionVersion)
        {
            var payload = EnvironmentPayload.ForAds(adsVersion, extensionVersion);
            var featureUsageEventType = FeatureUsageEventTypeFactory.EnvironmentInfo(payload);
            var usageReporter = UsageReportingService.GetUsageReporterForAds();
            usageReporter.ReportFeatureUsage(featureUsageEventType);
        }

        private static void ListAvailableStyles()
        {
            var styleProvider = new DiskStyleProvider();
            var userStyles = styleProvider.GetUserStyleNames();
            var names = FormattingConstants.BuiltInStyleNames;
            // Built-in names are printed first, followed by user style names, one per line.
            var ordered = names.Concat(userStyles);
            Console.WriteLine(string.Join(Environment.NewLine, ordered));
        }

        private static void ActiveStyleChanged(string styleName)
        {
            var featureUsageEventType =
                FeatureUsageEventTypeFactory.ActiveFormattingStyleChanged(styleName);
            var usageReporter = UsageReportingService.GetUsageReporterForAds();
            usageReporter.ReportFeatureUsage(featureUsageEventType);
        }

        private static void FormatSql(string sql, string styleName)
        {
            var styleProvider = new DiskStyleProvider();
            // The unwrapped provider is used, so an unknown name throws ArgumentException, and
            // Main reports it as an error.
            var activeStyle = styleProvider.GetStyleByName(styleName);
            var formatter = new Formatter();
            var stopwatch = Stopwatch.StartNew();
            var formattingResult = formatter.FormatScript(sql, activeStyle);
            // The elapsed time covers only FormatScript, and the size is the UTF-8 byte count of
            // the input; for example, "é;" counts 3 bytes. The report is sent before the success
            // check, so failed formats are reported too.
            SendFormattingInvokedUsageReport(styleName, stopwatch.Elapsed.TotalSeconds, Encoding.UTF8.GetByteCount(sql));
            if (!formattingResult.Success)
            {
                // All error messages are joined with ", " into the exception message that Main
                // prints.
                throw new Exception(string.Join(", ", formattingResult.Errors));
            }

            // Write adds no trailing newline, so the output is exactly the formatted script.
            Console.Out.Write(formattingResult.FormattedScript);
        }

        private static void SendFormattingInvokedUsageReport(string styleName, double secondsTakenToFormat, int scriptSizeInBytes)
        {
            var payload = new FormattingInvokedPayload(styleName, secondsTakenToFormat, scriptSizeInBytes,
                new NullFormatActions());
            var featureUsageEventType =
                FeatureUsageEventTypeFactory.FormattingInvoked(payload.ToDictionary());
            var usageReporter = UsageReportingService.GetUsageReporterForAds();
            usageReporter.ReportFeatureUsage(featureUsageEventType);
        }

        // These are reported for analysis of all format action menu commands including formatting w/ SqlFormatter
        // Not our concern with CLI, as SqlFormatter is the only thing invoked here.
        // To avoid nulls, this stubs out the IFormatActions and reports False for the values. 
        private sealed class NullFormatActions : IFormatActions
        {
            public bool FormatActionLayout { get; set; }

            public bool FormatActionApplyCasing { get; set; }

            public bool FormatActionInsertSemicolons { get; set; }

            public bool FormatActionExpandWildCards { get; set; }

            public bool FormatActionQualifyObjectNames { get; set; }

            public bool FormatActionRemoveSquareBrackets { get; set; }

            public bool FormatActionAddRemoveAsFromTableAlias { get; set; }

            public bool FormatActionNormaliseColumnAlias { get; set; }

            public bool FormatActionNUnicodeStrings { get; set; }

            public NormaliseColumnAliasBehaviour ColumnAliasBehaviour { get; set; }
        }
    }
}
