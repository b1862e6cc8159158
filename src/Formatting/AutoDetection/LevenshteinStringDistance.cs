/*
 * Computes edit distance using two rolling rows of the dynamic-programming table instead of the
 * full matrix, so memory grows only with the second string.
 */
using System;

namespace Format.Engine.Formatting.AutoDetection
{
	/// <summary>
	/// Calculate the Levenshtein Distance between two strings.
	/// https://en.wikipedia.org/wiki/Levenshtein_distance
	/// </summary>
	public class LevenshteinStringDistance
    {
		public static int CalculateDistance(string s, string t)
		{
			// Equal strings, including two nulls, return 0 before any Length is read.
			if (s == t)
			{
				return 0;
			}

			if (s.Length == 0)
			{
				return t.Length;
			}

			if (t.Length == 0)
			{
				return s.Length;
			}

			var m = t.Length;
			var v0Length = m + 1;
			
			var v0 = new int[v0Length];
			var v1 = new int[v0Length];
			for (int i = 0; i < v0Length; i++)
			{
				v0[i] = i;
			}

			for (int i = 0; i < s.Length; i++)
			{
				v1[0] = i + 1;

				for (int j = 0; j < m; j++)
				{
					var substitutionCost = s[i] == t[j] ? 0 : 1;
					v1[j + 1] = Math.Min(
						Math.Min(v1[j] + 1, v0[j + 1] + 1), 
						v0[j] + substitutionCost);
					// Copying v1 into v0 in place works because step j reads only v0[j] and
					// v0[j+1], and later steps read higher indexes.
					v0[j] = v1[j];
				}

				v0[m] = v1[m];
			}

			return v1[m];
		}
    }
}
