/*
 * Checks how the program starts. Main called with arguments returns 1 and reports that the version
 * has expired. Run with a token other than ProgramRunner.Token prints nothing and exits 0. The
 * command-line parser rejects an unknown option, writing help and never invoking the parsed
 * callback.
 */
using System;
using System.IO;
using CommandLine;
using Xunit;

namespace Format.Engine.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainReportsTheExpiredVersionAndFails()
        {
            // Console.Error is restored in finally, so a failed assert cannot leave later tests
            // writing into this StringWriter.
            var error = Console.Error;
            var written = new StringWriter();
            Console.SetError(written);
            try
            {
                Assert.Equal(1, Program.Main(new[] { "-t", ProgramRunner.Token }));
            }
            finally
            {
                Console.SetError(error);
            }

            Assert.Contains("has expired", written.ToString());
        }

        [Fact]
        public void AnotherTokenDoesNothing()
        {
            var result = ProgramRunner.Run(new Options { AuthToken = "other", ListAvailableStyles = true }, "select 1");

            Assert.Equal((0, "", ""), result);
        }

        [Fact]
        public void AnUnknownArgumentGivesTheHelpAndNoRun()
        {
            var help = new StringWriter();
            var ran = false;
            using var parser = new Parser(settings => settings.HelpWriter = help);

            parser.ParseArguments<Options>(new[] { "-t", ProgramRunner.Token, "--bogus" }).WithParsed(_ => ran = true);

            Assert.False(ran);
            Assert.Contains("--listAvailableStyles", help.ToString());
        }
    }
}
