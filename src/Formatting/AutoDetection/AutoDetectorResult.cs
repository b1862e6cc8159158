/*
 * Outcome of auto-detection: the chosen options, each accepted change, and the formatted script
 * and its distance to the original before and after.
 */
using Format.Engine.Formatting.Options;
using System.Collections.Generic;

namespace Format.Engine.Formatting.AutoDetection
{
    public class AutoDetectorResult
    {
		public bool HasImprovedOptions => ImprovementCharacters > 0;

		public LayoutOptions LayoutOptions { get; set; }

		public List<AutoDetectorImprovement> Improvements { get; set; }

		/// <summary>
		/// Characters saved; for example, an initial distance of 120 and a final of 90 give 30.
		/// HasImprovedOptions is true only when this is positive.
		/// </summary>
		public int ImprovementCharacters => InitialStyleDistance - FinalStyleDistance;

		public string InitialFormattedScript { get; set; }

		public int InitialStyleDistance { get; set; }

		public string FinalFormattedScript { get; set; }

		public int FinalStyleDistance { get; set; }
    }
}
