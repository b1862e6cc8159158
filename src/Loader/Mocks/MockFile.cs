/*
 * Imitates file reads and writes over a shared dictionary that maps paths to text. Reads return
 * the stored string or a new stream holding it. Overwrites go through a MemoryStream subclass that
 * decodes its bytes as UTF-8 and stores them in the dictionary only when the stream is disposed.
 */
using RedGate.SqlPrompt.Core.IO.FileSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Format.Engine.Loader.Mocks
{
    public sealed class MockFile : IFile
    {
        class StringStream : MemoryStream
        {
            private readonly Action<string> _disposeAction;

            public StringStream(Action<string> disposeAction)
            {
                _disposeAction = disposeAction;
            }

            protected override void Dispose(bool disposing)
            {
                // A disposed MemoryStream reports CanRead as false, so a second Dispose returns
                // here and does not store the contents again.
                if (!CanRead) return;
                this.Position = 0;
                var contents = UTF8Encoding.UTF8.GetString(ToArray());
                _disposeAction.Invoke(contents);

                base.Dispose(disposing);
            }
        }

        private readonly Dictionary<string, string> _files;

        public MockFile(Dictionary<string, string> files)
        {
            _files = files;
        }

        public string ReadAllText(string path)
        {
            if (!_files.TryGetValue(path, out var value))
            {
                // A missing path gives null rather than an exception.
                return null;
            }
            else
            {
                return value;
            }
        }

        public Stream OpenRead(string path)
        {
            if (_files.TryGetValue(path, out var file))
            {
                var stream = new MemoryStream();
                // The writer is flushed but not disposed, because disposing a StreamWriter closes
                // the stream that is handed back to the caller.
                var writer = new StreamWriter(stream);
                writer.Write(file);
                writer.Flush();
                stream.Position = 0;

                return stream;
            }

            return null;
        }

        public Stream OpenOverwrite(string path)
        {
            // Until the returned stream is disposed, the dictionary still holds the previous
            // contents for this path, or no entry at all.
            return new StringStream(newContents => _files[path] = newContents);
        }

        public bool Exists(string path)
        {
            return _files.ContainsKey(path);
        }

        public void Delete(string path)
        {
            _files.Remove(path);
        }

        public void WriteAllText(string path, string contents)
        {
            _files[path] = contents;
        }
    }
}
