/*
 * Keeps global named tallies in a shared dictionary whose names compare ignoring case, so "Load"
 * and "load" count together. WriteReport copies the pairs, sorts them by count from lowest to
 * highest and writes one "name: count" line each; Reset clears all tallies.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Lannevan.Diagnostics
{
	public static class Counter
	{
		public static void Count(string name)
		{
			int value;

			if (!Counts.TryGetValue(name, out value))
				Counts.Add(name, 1);
			else
				Counts[name] = value + 1;
		}

		public static void Reset()
		{
			Counts.Clear();
		}

		public static void ReportToDebug()
		{
			WriteReport(DebugTextWriter.Default);
		}

		public static void WriteReport(TextWriter writer)
		{
			List<KeyValuePair<string, int>> values = new List<KeyValuePair<string, int>>(Counts);

			values.Sort(
				delegate(KeyValuePair<string, int> left, KeyValuePair<string, int> right)
				{
					return left.Value.CompareTo(right.Value);
				});

			foreach (KeyValuePair<string, int> value in values)
			{
				writer.WriteLine("{0}: {1}", value.Key, value.Value);
			}
		}

		public static Dictionary<string, int> Counts = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
	}
}
