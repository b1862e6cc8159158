/*
 * Wraps another IStyleProvider so that an unknown style name resolves to the "Default" style
 * instead of failing; name listing passes straight through.
 */
using Format.Engine.Formatting.Options;

namespace Format.Engine
{
    public sealed class UseDefaultWhenInvalidActiveStyleProvider : IStyleProvider
    {
        private readonly IStyleProvider _styleProvider;

        public UseDefaultWhenInvalidActiveStyleProvider(IStyleProvider styleProvider)
        {
            _styleProvider = styleProvider;
        }

        public string[] GetStyleNames()
        {
            return _styleProvider.GetStyleNames();
        }

        public LayoutOptions GetStyleByName(string activeStyleName)
        {
            try
            {
                return _styleProvider.GetStyleByName(activeStyleName);
            }
            catch (System.ArgumentException)
            {
                // Only ArgumentException, the type DiskStyleProvider throws for unknown names,
                // triggers the fallback. If "Default" is also unknown, the second exception
                // propagates.
                return _styleProvider.GetStyleByName("Default");
            }
        }
    }
}
