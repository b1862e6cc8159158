/*
 * Gives the loader the real file system as an IDiskManager, building one directory accessor and
 * one file accessor in the constructor and exposing them as they are.
 */
using RedGate.SqlPrompt.Core.IO.FileSystem;

namespace Format.Engine.Loader.Disk
{
    public class FileSystemDiskManager : IDiskManager
    {
        public FileSystemDiskManager()
        {
            Directory = new FileSystemDirectory();
            File = new FileSystemFile();
        }

        public IDirectory Directory { get; }
        public IFile File { get; }
    }
}
