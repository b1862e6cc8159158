/*
 * Stores, finds and manages formatting styles, combining read-only embedded styles with user
 * styles kept as files in FormattingStylesFolder. A user style's file name is its sanitized name
 * plus StyleFileExtension. All disk access goes through an IDiskManager, so tests can supply an
 * in-memory one. Every file read passes through Load, which upgrades the style and makes its name
 * follow the file name. Writes and deletes are skipped for embedded styles, and renaming works as
 * clone then delete.
 */
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Loader.Disk;
using Format.Engine.Formatting.Options;
using System.IO;

namespace Format.Engine.Loader
{
    public class StylesManager
    {
        public const string StyleFileExtension = ".sqlpromptstylev2";

        private readonly IDiskManager _diskManager;

        private readonly DiskSerialiser _serialiser;

        private readonly EmbeddedStylesManager _embeddedStylesManager = new EmbeddedStylesManager();

        public string FormattingStylesFolder { get; set; }

        public StylesManager(string formattingStylesFolder) : this(formattingStylesFolder, new FileSystemDiskManager())
        {
        }

        internal StylesManager(string formattingStylesFolder, IDiskManager diskManager)
        {
            FormattingStylesFolder = formattingStylesFolder;
            _diskManager = diskManager;
            _serialiser = new DiskSerialiser(_diskManager);

            // The style folder is created during construction, so later listing and saving find it
            // already present.
            EnsureV2StyleFolderExists();
        }

        public void SaveStyle(LayoutOptions layoutOptions)
        {
            // Embedded styles are never written to disk; the call simply returns.
            if (layoutOptions.IsEmbeddedStyle) return;

            _serialiser.WriteToFile(this.GetFilePathForStyle(layoutOptions), layoutOptions);
        }

        public void DeleteStyle(LayoutOptions layoutOptions)
        {
            if (layoutOptions.IsEmbeddedStyle) return;

            // The file is found by loading every user style and matching on Name, not by building
            // the path from the name.
            var styleFilePath = GetExistingFilePathForStyle(layoutOptions);

            if (!string.IsNullOrEmpty(styleFilePath))
            {
                _diskManager.File.Delete(styleFilePath);
            }
        }

        public void DeleteStyleFile(string styleName)
        {
            var styleFilePath = GetFilePathForStyle(styleName);

            if (_diskManager.File.Exists(styleFilePath))
            {
                _diskManager.File.Delete(styleFilePath);
            }
        }

        /// <summary>
        /// Get a style with a given name. Checks embedded styles first then user styles.
        /// </summary>
        /// <returns>A style or null if it could not be found</returns>
        public LayoutOptions GetStyle(string name)
        {
            // Embedded styles win, so a user file with the same name as an embedded style is never
            // returned here.
            return _embeddedStylesManager.GetEmbeddedStyle(name) ?? GetUserStyle(name);
        }

        /// <summary>
        /// Get a user style ignoring any embedded styles
        /// </summary>
        /// <returns>A style or null if it could not be found</returns>
        public LayoutOptions GetUserStyle(string name)
        {
            string stylePath = this.GetFilePathForStyle(name);

            if (!_diskManager.File.Exists(stylePath)) return null;

            return Load(stylePath);
        }

        /// <summary>
        /// Gets all locally installed styles
        /// </summary>
        public IEnumerable<LayoutOptions> GetStyles()
        {
            // User styles come first, and Union drops any item equal to one already yielded, using
            // LayoutOptions equality.
            return GetUserStyles().Union(_embeddedStylesManager.GetEmbeddedStyles());
        }

        public IList<LayoutOptions> GetUserStyles()
        {
            // ToList() is required to not keep reopening the file stream each time data is required when iterating over an IEnumerable 
            return GetUserStylesInternal().Select(x => x.Value).ToList();
        }

        /// <summary>
        /// The sequence is lazy and yields pairs of path and style. Any exception while ensuring
        /// the folder or listing files ends it with no items. Files that fail to load are skipped.
        /// </summary>
        private IEnumerable<KeyValuePair<string, LayoutOptions>> GetUserStylesInternal()
        {
            string[] files;
            try
            {
                EnsureV2StyleFolderExists();
                files = _diskManager.Directory.GetFiles(this.FormattingStylesFolder, "*" + StyleFileExtension, SearchOption.TopDirectoryOnly);
            }
            catch
            {
                yield break;
            }

            foreach (string stylePath in files)
            {
                var style = Load(stylePath);
                if (style != null)
                    yield return new KeyValuePair<string, LayoutOptions>(stylePath, style);
            }
        }

        public LayoutOptions CloneStyle(string newName, LayoutOptions basedOn)
        {
            var clone = basedOn.Clone();
            // The clone is forced to be a user style, so that SaveStyle writes it to the file for
            // the new name.
            clone.Name = newName;
            clone.IsEmbeddedStyle = false;

            SaveStyle(clone);

            return clone;
        }

        public void RenameStyle(string newName, LayoutOptions layoutOptions)
        {
            if (layoutOptions.IsEmbeddedStyle) return;

            // The comparison is case-sensitive, so names that differ only in case still go through
            // clone and delete.
            if (layoutOptions.Name.Equals(newName, System.StringComparison.InvariantCulture)) return;

            // The new file is saved before the old one is deleted. DeleteStyle finds the original
            // by its Name, which is unchanged because only the clone was renamed.
            CloneStyle(newName, layoutOptions);
            DeleteStyle(layoutOptions);
        }

        public bool IsEmbeddedStyle(string styleName)
        {
            return _embeddedStylesManager.GetEmbeddedStyles().Any(x => x.Name == styleName);
        }

        public void EnsureV2StyleFolderExists()
        {
            if (!_diskManager.Directory.Exists(FormattingStylesFolder))
            {
                _diskManager.Directory.CreateDirectory(FormattingStylesFolder);
            }
        }

        private LayoutOptions Load(string filePath)
        {
            // Any exception from reading, upgrading or renaming gives null, so one bad file does
            // not stop the other styles from loading.
            try
            {
                var layoutOptions = _serialiser.ReadFromFile(filePath);
                if (layoutOptions != null)
                {
                    // apply any compatibility upgrades
                    var upgrader = new LayoutOptionsUpgrader();
                    upgrader.DoUpgrade(layoutOptions);

                    RenameStyleIfFileNameHasChanged(filePath, layoutOptions);
                    return layoutOptions;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        private void RenameStyleIfFileNameHasChanged(string filePath, LayoutOptions layoutOptions)
        {
            var fileNameWithoutPath = Path.GetFileNameWithoutExtension(filePath);
            var fullFilePath = GetFilePathForStyle(layoutOptions);
            var currentFileNameWithoutPath = Path.GetFileNameWithoutExtension(fullFilePath);

            // For example, a file named Team.sqlpromptstylev2 that holds a style named Old maps to
            // Old.sqlpromptstylev2, so the Name becomes Team. A difference only in case, such as
            // team, keeps the stored Name.
            if (!string.Equals(fileNameWithoutPath, currentFileNameWithoutPath, System.StringComparison.CurrentCultureIgnoreCase))
            {
                layoutOptions.Name = fileNameWithoutPath;
            }
        }

        private string GetExistingFilePathForStyle(LayoutOptions layoutOptions)
        {
            // When nothing matches, FirstOrDefault returns a default pair whose Key is null, and
            // DeleteStyle treats that as no file.
            return GetUserStylesInternal()
                .FirstOrDefault(x => x.Value.Name == layoutOptions.Name)
                .Key; // Key is the path which led us to the first object being returned
        }

        public string GetFilePathForStyle(LayoutOptions layoutOptions)
        {
            return GetFilePathForStyle(layoutOptions.Name);
        }

        public string GetFilePathForStyle(string styleName)
        {
            var sanitizedFileName = SanitizeFileName(styleName);
            return Path.Combine(FormattingStylesFolder, sanitizedFileName + StyleFileExtension);
        }

        public static string SanitizeFileName(string fileName)
        {
            var sanitized = fileName;
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                // Each character that is invalid in file names becomes an underscore, so "A/B"
                // becomes "A_B". Different names can therefore map to the same file.
                sanitized = sanitized.Replace(invalidChar, '_');
            }
            return sanitized;
        }
    }
}
