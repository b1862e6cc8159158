/*
 * Exercises StylesManager against the real disk, through ProgramRunner.StylesFolder or a fresh
 * temporary folder. It also runs it against MockDiskManager, whose dictionary from path to content
 * the tests read and edit directly. The remaining tests cover the version upgrader, the
 * serializer's errors, the fallback to Default for an unknown active style, and the list the
 * program prints for ListAvailableStyles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Format.Engine.Formatting.Options;
using Format.Engine.Loader;
using Format.Engine.Loader.Mocks;
using Xunit;

namespace Format.Engine.Tests
{
    public class StylesTests
    {
        /// <summary>
        /// A path used only with MockDiskManager in these tests.
        /// </summary>
        private const string Folder = "/styles";

        /// <summary>
        /// Sets only the name and the current options version; every other option keeps its
        /// LayoutOptions default.
        /// </summary>
        private static LayoutOptions Style(string name) =>
            new LayoutOptions { Name = name, OptionsVersion = LayoutOptions.CurrentOptionsVersion };

        [Fact]
        public void ListAvailableStylesPrintsTheBuiltInNamesThenTheUserStyles()
        {
            // Saved into ProgramRunner.StylesFolder, so the listing run below can find it.
            new StylesManager(ProgramRunner.StylesFolder).SaveStyle(Style("Listed"));

            var result = ProgramRunner.Run(new Options { AuthToken = ProgramRunner.Token, ListAvailableStyles = true });

            // The output is split on Environment.NewLine, one name per line, and the built-in
            // Default must come first with user styles after it.
            var lines = result.Out.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Default", lines[0]);
            Assert.Contains("Listed", lines.Skip(1));
        }

        [Fact]
        public void StylesRoundTripThroughTheRealDisk()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var manager = new StylesManager(folder);
            var style = Style("Round trip");
            style.WrapColumn = 7;

            manager.SaveStyle(style);
            // Reading the style through a new StylesManager on the same folder checks the value
            // that was written to disk.
            Assert.Equal(7, new StylesManager(folder).GetStyle("Round trip").WrapColumn);

            manager.DeleteStyle(style);
            Assert.Null(manager.GetStyle("Round trip"));
            // Deleting the only style leaves the folder with no files at all.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void EmbeddedStylesAreProtected()
        {
            var files = new Dictionary<string, string>();
            var manager = new StylesManager(Folder, new MockDiskManager(files));
            var embedded = manager.GetStyle("Default");

            Assert.True(manager.IsEmbeddedStyle("Default"));
            Assert.True(embedded.IsEmbeddedStyle);
            manager.SaveStyle(embedded);
            manager.DeleteStyle(embedded);
            manager.RenameStyle("Other", embedded);
            // Save, delete and rename on an embedded style write no style file; the only entry
            // expected is the one for Path.Combine(Folder, ".").
            Assert.Equal(new[] { Path.Combine(Folder, ".") }, files.Keys);
        }

        [Fact]
        public void UserStylesAreSavedListedClonedRenamedAndDeleted()
        {
            var files = new Dictionary<string, string>();
            var manager = new StylesManager(Folder, new MockDiskManager(files));
            var style = Style("a/b");

            manager.SaveStyle(style);
            // The slash in "a/b" becomes an underscore in the file name, while the loaded style
            // keeps the name "a/b".
            Assert.True(files.ContainsKey(Path.Combine(Folder, "a_b" + StylesManager.StyleFileExtension)));
            Assert.Equal("a/b", manager.GetStyle("a/b").Name);

            var clone = manager.CloneStyle("Copy", manager.GetStyle("Default"));
            // Cloning an embedded style gives a user style.
            Assert.False(clone.IsEmbeddedStyle);
            manager.RenameStyle("Renamed", style);
            // Renaming replaces "a/b", so Copy and Renamed are the only user styles; OrderBy keeps
            // the check independent of listing order.
            Assert.Equal(new[] { "Copy", "Renamed" }, manager.GetUserStyles().Select(s => s.Name).OrderBy(n => n));
            // GetStyles lists the built-in styles along with the user styles.
            Assert.Contains("Default", manager.GetStyles().Select(s => s.Name));

            manager.DeleteStyle(clone);
            Assert.Equal(new[] { "Renamed" }, manager.GetUserStyles().Select(s => s.Name));
        }

        [Fact]
        public void AStyleTakesTheNameOfItsFile()
        {
            var files = new Dictionary<string, string>();
            var manager = new StylesManager(Folder, new MockDiskManager(files));
            manager.SaveStyle(Style("Old"));
            var path = manager.GetFilePathForStyle("Old");
            // Moving the saved content under the path for "New" makes the style load as "New", so
            // its name comes from the file path and not from what was saved.
            files[manager.GetFilePathForStyle("New")] = files[path];
            files.Remove(path);

            Assert.Equal("New", manager.GetStyle("New").Name);
        }

        [Fact]
        public void TheUpgraderMovesAVersionZeroStyleForward()
        {
            // A style built without OptionsVersion starts at version zero.
            var style = new LayoutOptions { CommaAlignment = CommaAlignment.EndOfLine };

            // The upgrade maps EndOfLine comma alignment to ToList, leaves
            // PlaceCommasBeforeListItems off and stamps the current version.
            new LayoutOptionsUpgrader().DoUpgrade(style);

            Assert.Equal(CommaAlignment.ToList, style.CommaAlignment);
            Assert.False(style.PlaceCommasBeforeListItems);
            Assert.Equal(LayoutOptions.CurrentOptionsVersion, style.OptionsVersion);
        }

        [Theory]
        [InlineData("", "Layout options is not valid XML")]
        [InlineData("<Other xmlns=\"urn:x\"/>", "The content has inappropriate layout options schema")]
        public void TheSerializerRejectsWhatIsNoStyle(string content, string message)
        {
            // Empty text is not XML at all, while a well-formed element in another namespace fails
            // the schema check; each case gives its own message.
            var e = Assert.Throws<InvalidLayoutOptionsContentException>(() => LayoutOptionsSerializer.Deserialize(content));

            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void AnUnknownActiveStyleFallsBackToDefault()
        {
            new StylesManager(ProgramRunner.StylesFolder).SaveStyle(Style("Known"));
            // The wrapper returns Default for a name the disk provider cannot find and passes
            // known names through.
            var provider = new UseDefaultWhenInvalidActiveStyleProvider(new DiskStyleProvider());

            Assert.Equal("Default", provider.GetStyleByName("Missing").Name);
            Assert.Equal("Known", provider.GetStyleByName("Known").Name);
        }
    }
}
