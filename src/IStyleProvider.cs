/*
 * Exposes available style names and looks up layout options by name.
 */
using Format.Engine.Formatting.Options;

namespace Format.Engine
{
    public interface IStyleProvider
    {
        string[] GetStyleNames();

        LayoutOptions GetStyleByName(string activeStyleName);
    }
}
