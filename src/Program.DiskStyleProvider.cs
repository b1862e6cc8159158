/*
 * Serves style names and style options from the folder returned by
 * StorageFolders.GetFormattingV2StylesPath. Each call creates a new StylesManager, so no state is
 * kept between calls.
 */
using System.Linq;
using Format.Engine.Formatting.Options;
using Format.Engine.Loader;
using RedGate.SqlPrompt.Metadata;

namespace Format.Engine
{
    public class DiskStyleProvider : IStyleProvider
    {
        public string[] GetUserStyleNames()
        {
            var stylesManager = new StylesManager(StorageFolders.GetFormattingV2StylesPath());
            // Returns only user-defined style names, whereas GetStyleNames uses GetStyles.
            return stylesManager.GetUserStyles().Select(x => x.Name).ToArray();
        }

        public string[] GetStyleNames()
        {
            var stylesManager = new StylesManager(StorageFolders.GetFormattingV2StylesPath());
            return stylesManager.GetStyles().Select(x => x.Name).ToArray();
        }

        public LayoutOptions GetStyleByName(string activeStyleName)
        {
            var stylesManager = new StylesManager(StorageFolders.GetFormattingV2StylesPath());
            var layoutOptions = stylesManager.GetStyle(activeStyleName);
            // Turns a null from StylesManager into an ArgumentException.
            // UseDefaultWhenInvalidActiveStyleProvider catches that type to fall back to the
            // Default style.
            if (layoutOptions == null)
            {
                throw new System.ArgumentException("Unknown style name '" + activeStyleName + "'");
            }

            return layoutOptions;
        }
    }
}
