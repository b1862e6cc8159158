/*
 * Turns an XML string into a LayoutOptions by writing the string into a memory stream and reading
 * it back with DataContractSerializer. XML syntax errors and schema errors are translated into
 * InvalidLayoutOptionsContentException.
 */
using Format.Engine.Formatting.Options;

namespace Format.Engine.Loader
{
    public static class LayoutOptionsSerializer
    {
        public static LayoutOptions Deserialize(string serialisedObj)
        {
            using (var memoryStream = new System.IO.MemoryStream())
            using (var streamWriter = new System.IO.StreamWriter(memoryStream))
            {
                // StreamWriter on a bare stream encodes as UTF-8 without a byte order mark.
                streamWriter.Write(serialisedObj);
                streamWriter.Flush();
                // Both the Flush above and this rewind are needed; without them the serializer
                // would read an empty or partial stream.
                memoryStream.Position = 0;
                try
                {
                    return new System.Runtime.Serialization.DataContractSerializer(typeof (LayoutOptions))
                               .ReadObject(memoryStream) as LayoutOptions;
                }
                catch (System.Xml.XmlException e)
                {
                    // Only XmlException and SerializationException are translated; any other
                    // exception propagates unchanged.
                    throw new InvalidLayoutOptionsContentException("Layout options is not valid XML", e);
                }
                catch (System.Runtime.Serialization.SerializationException e)
                {
                    throw new InvalidLayoutOptionsContentException("The content has inappropriate layout options schema", e);
                }
            }
        }
    }
}
