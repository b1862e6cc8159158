/*
 * Finds tab stops from the configured number of spaces per tab. For example, with 4 spaces, column
 * 6 has previous tab stop 4 and next tab stop 8, and column 8 is itself a tab stop.
 */
using Format.Engine.Formatting.Options;

namespace Format.Engine.Formatting.Helpers
{
    internal class TabBehaviourHelper
    {
        private readonly LayoutOptions _options;

        public TabBehaviourHelper(LayoutOptions options)
        {
            _options = options;
        }

        public bool IsColumnAtTab(int column)
        {
            return (column % _options.NumberOfSpacesInTab) == 0;
        }

        public int NextTabColumnOrSelf(int column)
        {
            if (IsColumnAtTab(column))
                return column;

            return PreviousTabColumn(column) + _options.NumberOfSpacesInTab;
        }

        public int PreviousTabColumn(int column)
        {
            // The remainder is the distance back to the previous tab stop, so subtracting it
            // rounds the column down.
            int distanceToNextTab = column % _options.NumberOfSpacesInTab;
            return column - distanceToNextTab;
        }
    }
}
