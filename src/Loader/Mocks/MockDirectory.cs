/*
 * Imitates directory operations over an in-memory dictionary that maps file paths to contents; the
 * caller may share this dictionary with a mock file.
 */
using RedGate.SqlPrompt.Core.IO.FileSystem;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Format.Engine.Loader.Mocks
{
    public sealed class MockDirectory : IDirectory
    {
        private readonly Dictionary<string, string> _files;

        public MockDirectory(Dictionary<string, string> files)
        {
            _files = files;
        }

        public string[] GetFiles(string path, string filter, SearchOption searchOption)
        {
            // Only keys whose directory part equals path exactly are returned, so files in nested
            // folders never match. The filter "*.*" keeps every such key.
            if (filter == "*.*")
            {
                return _files
                    .Where(file => Path.GetDirectoryName(file.Key) == path)
                    .Select(file => file.Key)
                    .ToArray();
            }

            // Any other filter is reduced to its extension, for example "*.sqlpromptstylev2"
            // becomes ".sqlpromptstylev2". That extension is then matched case-insensitively
            // against the end of each key.
            var extension = Path.GetExtension(filter);
            return _files
                .Where(file => (Path.GetDirectoryName(file.Key) == path) && file.Key.EndsWith(extension, System.StringComparison.CurrentCultureIgnoreCase))
                .Select(file => file.Key)
                .ToArray();
        }

        public bool Exists(string path)
        {
            return _files.Any(file => file.Key.StartsWith(path)) || _files.ContainsKey(Path.Combine(path, "."));
        }

        /// <summary>
        /// Directories exist only as marker keys ending in "." with empty contents. Dictionary.Add
        /// throws if that marker is already present.
        /// </summary>
        public void CreateDirectory(string path)
        {
            _files.Add(Path.Combine(path, "."), string.Empty);
        }
    }
}
