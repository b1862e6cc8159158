/*
 * Records one accepted option change: the property name, plus its value and edit distance before
 * and after.
 */
namespace Format.Engine.Formatting.AutoDetection
{
    public class AutoDetectorImprovement
    {
        public string PropertyName { get; set; }

        public object BeforeValue { get; set; }

        public int BeforeDistance { get; set; }

        public object AfterValue { get; set; }

        public int AfterDistance { get; set; }
    }
}
