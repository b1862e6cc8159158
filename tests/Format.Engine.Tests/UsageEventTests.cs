/*
 * Each test runs the program through ProgramRunner, either with option flags or with a script to
 * format, and then checks that the last line of the usage log holds the expected event name and
 * fields.
 */
using System.IO;
using System.Linq;
using Format.Engine.Formatting.Options;
using Format.Engine.Loader;
using Xunit;

namespace Format.Engine.Tests
{
    public class UsageEventTests
    {
        private static string LastEvent()
        {
            // Last throws on an empty log, so each test must make its run append an event first.
            return File.ReadLines(ProgramRunner.UsageLog).Last();
        }

        [Fact]
        public void AdsStartedLogsTheVersions()
        {
            ProgramRunner.Run(new Options { AuthToken = ProgramRunner.Token, AdsStarted = true, AdsVersion = "1.2", ExtensionVersion = "3.4" });

            Assert.Equal("EnvironmentInfo {ads_version=1.2, extension_version=3.4}", LastEvent());
        }

        [Fact]
        public void ActiveStyleChangedLogsTheStyle()
        {
            ProgramRunner.Run(new Options { AuthToken = ProgramRunner.Token, ActiveStyleChanged = true, StyleName = "Mine" });

            Assert.Equal("ActiveFormattingStyleChanged {style=Mine}", LastEvent());
        }

        [Fact]
        public void FormattingLogsTheStyleTheTimeAndTheSizeInBytes()
        {
            ProgramRunner.Format("select 'é'");
            // The script has 10 characters, but é takes two bytes in UTF-8, which gives the
            // expected 11.
            Assert.Matches(@"^FormattingInvoked \{style=Default, duration_seconds=[0-9.]+, script_size_bytes=11, enabled_formatting_actions=\{", LastEvent());

            new StylesManager(ProgramRunner.StylesFolder).SaveStyle(new LayoutOptions { Name = "Mine", OptionsVersion = LayoutOptions.CurrentOptionsVersion });
            ProgramRunner.Format("select 1", "Mine");
            // The saved style "Mine" is logged as Custom, not by its name.
            Assert.StartsWith("FormattingInvoked {style=Custom,", LastEvent());
        }
    }
}
