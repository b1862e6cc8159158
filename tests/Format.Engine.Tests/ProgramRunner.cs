using System;
using System.IO;
using System.Reflection;
using RedGate.SQLPrompt.UsageReporting.UsageData.Reporting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Format.Engine.Tests
{
    /// <summary>
    /// Starts the program behind its expiry check, at Program.Run, with standard input, output
    /// and error redirected, and the user's data folder pointed at a temporary folder.
    /// </summary>
    internal static class ProgramRunner
    {
        public const string Token = "AUTH_TOKEN_PLACEHOLDER";

        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "format-engine-tests-" + Guid.NewGuid());

        static ProgramRunner()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        }

        public static string StylesFolder => Path.Combine(DataFolder, "Format.Engine", "Styles");

        public static string UsageLog => Path.Combine(DataFolder, "Format.Engine", "usage-events.log");

        /// <summary>
        /// Returns what Main would: the exit code, standard output and standard error. Usage events
        /// are flushed afterwards, as Main does in its finally.
        /// </summary>
        public static (int Code, string Out, string Error) Run(Options options, string input = "")
        {
            var run = typeof(Program).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);
            var (stdin, stdout, stderr) = (Console.In, Console.Out, Console.Error);
            var output = new StringWriter();
            var error = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            Console.SetError(error);
            var code = 0;
            try
            {
                run.Invoke(null, new object[] { options });
            }
            catch (TargetInvocationException e)
            {
                error.WriteLine(e.InnerException.Message);
                code = 1;
            }
            finally
            {
                UsageReportingService.Flush();
                Console.SetIn(stdin);
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }

            return (code, output.ToString(), error.ToString());
        }

        public static string Lines(params string[] lines) => string.Join("\n", lines);

        public static (int Code, string Out, string Error) Format(string script, string styleName = "Default") =>
            Run(new Options { AuthToken = Token, StyleName = styleName }, script);
    }
}
