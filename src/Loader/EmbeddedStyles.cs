using System.Resources;

namespace Format.Engine.Loader
{
    /// <summary>
    /// The built-in styles, one resource entry per style, each its UTF-8 XML bytes.
    /// </summary>
    internal static class EmbeddedStyles
    {
        internal static ResourceManager ResourceManager { get; } =
            new ResourceManager("Format.Engine.Loader.EmbeddedStyles", typeof(EmbeddedStyles).Assembly);
    }
}
