/*
 * Tab and space use for indentation, numbered 1 to 3.
 */
namespace Format.Engine.Formatting.Options
{
    public enum TabBehaviour
    {
        OnlySpaces = 1,
        TabsWherePossible = 2,
        OnlyTabs = 3,
    }
}
