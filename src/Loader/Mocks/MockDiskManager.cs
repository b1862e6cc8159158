/*
 * Builds an in-memory IDiskManager that needs no real file system.
 */
using System.Collections.Generic;
using Format.Engine.Loader.Disk;
using RedGate.SqlPrompt.Core.IO.FileSystem;

namespace Format.Engine.Loader.Mocks
{
    public sealed class MockDiskManager : IDiskManager
    {
        public MockDiskManager() : this(new Dictionary<string, string>())
        {
        }

        public MockDiskManager(Dictionary<string, string> files)
        {
            // Both mocks share one dictionary, so a file written through File shows up in
            // Directory listings and existence checks.
            Directory = new MockDirectory(files);
            File = new MockFile(files);
        }

        public IDirectory Directory { get; }

        public IFile File { get; }
    }
}
