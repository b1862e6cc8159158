/*
 * Checks that AutoDetector, given a default LayoutOptions and a script written with leading
 * commas, lowers the style distance. It must also turn PlaceCommasBeforeListItems on and name that
 * property among its improvements.
 */
using System.Linq;
using Format.Engine.Formatting.AutoDetection;
using Format.Engine.Formatting.Options;
using Xunit;

namespace Format.Engine.Tests
{
    public class AutoDetectorTests
    {
        [Fact]
        public void TunesAStyleTowardCommasBeforeListItems()
        {
            const string script = "select a\n,b\n,c\nfrom t\n\ninsert into t (a\n,b)\nvalues (1, 2)";

            var result = AutoDetector.ImproveOptions(new LayoutOptions(), script);

            Assert.True(result.FinalStyleDistance < result.InitialStyleDistance);
            Assert.Contains(result.Improvements, i => i.PropertyName == nameof(LayoutOptions.PlaceCommasBeforeListItems));
            Assert.True(result.LayoutOptions.PlaceCommasBeforeListItems);
        }
    }
}
