/*
 * Infers layout options from an existing script by greedy search. It reformats the script under
 * candidate option values and keeps whichever values bring the output closest to the original
 * text, measured by Levenshtein edit distance. ImproveOptions works on a clone of the given
 * options and repeats full passes over every public property until a pass changes nothing. It then
 * reports the distance before and after, along with each accepted change.
 */
using Format.Engine.Formatting.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Format.Engine.Formatting.AutoDetection
{
	public static class AutoDetector
    {
		public static AutoDetectorResult ImproveOptions(LayoutOptions initialOptions, string script)
		{
			var newOptions = initialOptions.Clone();
			var improvements = new List<AutoDetectorImprovement>();

			var initialFormattedScript = FormatWithoutUnformatting(script, newOptions);
			// Levenshtein distance is symmetric, so the argument order here and in
			// MatchPropertiesToScript does not change the result.
			var initialDistance = CalculateDistance(initialFormattedScript, script);

			IList<AutoDetectorImprovement> newImprovements;
			// Changing one property can make a different value of an earlier property better, so
			// passes repeat until one yields no improvement.
			do
			{
				newImprovements = MatchPropertiesToScript(newOptions, script);
				improvements.AddRange(newImprovements);
			} while (newImprovements.Any());

			var finalFormattedScript = FormatWithoutUnformatting(script, newOptions);
			var finalDistance = CalculateDistance(finalFormattedScript, script);
			return new AutoDetectorResult 
			{
				LayoutOptions = newOptions,
				InitialFormattedScript = initialFormattedScript,
				InitialStyleDistance = initialDistance,
				FinalFormattedScript = finalFormattedScript,
				FinalStyleDistance = finalDistance,
				Improvements = improvements
			};
		}

		private static IList<AutoDetectorImprovement> MatchPropertiesToScript(LayoutOptions layoutOptions, string script)
		{
			var improvements = new List<AutoDetectorImprovement>();
			var initialFormattedScript = FormatWithoutUnformatting(script, layoutOptions);
			// Baseline for this pass. It drops each time a property improves, so later properties
			// are judged against the options already chosen.
			var curDist = CalculateDistance(script, initialFormattedScript);

			foreach (var property in layoutOptions.GetType().GetProperties())
			{
				var currentValue = property.GetValue(layoutOptions, null);


				var candidacies = GetCandidatesForProperty(property)
					.Where(o => o != currentValue)
					.ToList();

				var closestDist = curDist;
				var closestDistValue = currentValue;
				foreach(var candidate in candidacies)
				{
					property.SetValue(layoutOptions, candidate, null);
					var formattedScript = FormatWithoutUnformatting(script, layoutOptions);
					var dist = CalculateDistance(script, formattedScript);
					// The strict comparison means a candidate must beat the best so far; on a tie
					// the current value, or the earlier candidate, is kept.
					if (dist < closestDist)
					{
						closestDist = dist;
						closestDistValue = candidate;
					}
				}

				if (closestDist < curDist)
				{
					property.SetValue(layoutOptions, closestDistValue, null);
					var improvement = new AutoDetectorImprovement
					{
						PropertyName = property.Name,
						BeforeValue = currentValue,
						BeforeDistance = curDist,
						AfterValue = closestDistValue,
						AfterDistance = closestDist
					};
					improvements.Add(improvement);
					curDist = closestDist;
				}
				else
				{
					// Restores the starting value, because trying candidates left the property set
					// to the last one tried. Properties of other types have no candidates and are
					// simply written back.
					property.SetValue(layoutOptions, currentValue, null);
				}
			}
			return improvements;
		}

		private static int CalculateDistance(string scriptA, string scriptB)
		{
			return LevenshteinStringDistance.CalculateDistance(scriptA, scriptB);
		}

		private static IEnumerable<object> GetCandidatesForProperty(System.Reflection.PropertyInfo property)
		{
			var candidates = new List<object>();
			if (property.PropertyType == typeof(bool))
			{
				candidates.Add(false);
				candidates.Add(true);
			}

			if (property.PropertyType.IsEnum)
			{
				foreach (var option in Enum.GetValues(property.PropertyType))
				{
					candidates.Add(option);
				}
			}

			// Integer properties are tried only at these fixed values, not searched over a range.
			if (property.PropertyType == typeof(int))
			{
				candidates.Add(1);
				candidates.Add(2);
				candidates.Add(4);
				candidates.Add(8);
				candidates.Add(35);
				candidates.Add(55);
				candidates.Add(78);
				candidates.Add(100);
				candidates.Add(120);
				candidates.Add(160);
			}

			if (property.PropertyType == typeof(BeforeAndAfter))
			{
				candidates.Add(new BeforeAndAfter(false, false));
				candidates.Add(new BeforeAndAfter(false, true));
				candidates.Add(new BeforeAndAfter(true, false));
				candidates.Add(new BeforeAndAfter(true, true));
			}

			return candidates;
		}

		private static string FormatWithoutUnformatting(string script, LayoutOptions options)
		{
			var scriptWriter = new ScriptWriter();
			var formatter = new SqlFormatter(options);
			formatter.Format(script, scriptWriter, CancellationToken.None, out var formatErrors);
			return scriptWriter.GetScript();
		}
    }
}
