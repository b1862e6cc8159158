// Working replacement for the maker's file-system library: the members that the styles code
// calls through IFile and IDirectory, done on the real disk through System.IO.
using System.IO;

namespace RedGate.SqlPrompt.Core.IO.FileSystem
{
    public interface IFile
    {
        Stream OpenRead(string path);

        Stream OpenOverwrite(string path);

        bool Exists(string path);

        void Delete(string path);
    }

    public interface IDirectory
    {
        string[] GetFiles(string path, string filter, SearchOption searchOption);

        bool Exists(string path);

        void CreateDirectory(string path);
    }

    public sealed class FileSystemFile : IFile
    {
        public Stream OpenRead(string path) => File.OpenRead(path);

        public Stream OpenOverwrite(string path) => new FileStream(path, FileMode.Create, FileAccess.Write);

        public bool Exists(string path) => File.Exists(path);

        public void Delete(string path) => File.Delete(path);
    }

    public sealed class FileSystemDirectory : IDirectory
    {
        public string[] GetFiles(string path, string filter, SearchOption searchOption) =>
            Directory.GetFiles(path, filter, searchOption);

        public bool Exists(string path) => Directory.Exists(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
    }
}
