/*
 * Exposes directory and file access objects through two get-only properties.
 */
using RedGate.SqlPrompt.Core.IO.FileSystem;

namespace Format.Engine.Loader.Disk
{
    public interface IDiskManager
    {
        IDirectory Directory { get; }
        IFile File  { get; }
    }
}
