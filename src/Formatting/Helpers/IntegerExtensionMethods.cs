/*
 * Extension that limits an int to the inclusive range from min to max.
 */
using System;

namespace Format.Engine.Formatting.Helpers
{
    internal static class IntegerExtensionMethods
    {
        public static int Clamp(this int number, int min, int max)
        {
            return Math.Max(min, Math.Min(max, number));
        }
    }
}
