/*
 * Reads and writes LayoutOptions as indented XML through DataContractSerializer. All file access
 * goes through the injected IDiskManager rather than the file system directly. Each call builds
 * its own serializer, so reads and writes share no state beyond the disk manager.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Format.Engine.Formatting.Options;
using Format.Engine.Loader.Disk;

namespace Format.Engine.Loader
{
    public class DiskSerialiser
    {
        private readonly IDiskManager _diskManager;

        public DiskSerialiser(IDiskManager diskManager)
        {
            _diskManager = diskManager;
        }

        public LayoutOptions ReadFromFile(string fileName)
        {
            var serialiser = new DataContractSerializer(typeof(LayoutOptions));

            try
            {
                using (var stream = _diskManager.File.OpenRead(fileName))
                {
                    return serialiser.ReadObject(stream) as LayoutOptions;
                }
            }
            catch (System.Exception)
            {
                // Any failure here yields null instead of an exception, including a missing file,
                // malformed XML or a schema mismatch, so callers must check the result for null.
                return null;
            }
        }

        public void WriteToFile(string fileName, LayoutOptions obj)
        {
            var serialiser = new DataContractSerializer(typeof(LayoutOptions));
            // Indent = true puts each XML element on its own indented line.
            var writerSettings = new XmlWriterSettings { Indent = true };

            using (var stream = _diskManager.File.OpenOverwrite(fileName))
            {
                using (var writer = XmlWriter.Create(stream, writerSettings))
                {
                    // Unlike ReadFromFile, write errors are not caught and reach the caller. The
                    // nested usings dispose the XML writer before the stream, so buffered XML is
                    // flushed into the stream before it closes.
                    serialiser.WriteObject(writer, obj);
                }
            }
        }
    }
}
