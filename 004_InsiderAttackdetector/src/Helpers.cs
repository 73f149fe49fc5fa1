/*
 * Shared utilities for converting event times, trimming a trailing comma, and listing log CSVs as
 * a numbered menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace InsiderAttackdetector
{
	public static class Helpers
	{
		static DateTime WINDOWS_EPOCH_START =
			new DateTime(1601, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Counts 100-nanosecond ticks from the epoch above and returns the result in local time.
		/// </summary>
		public static DateTime GetDateFromTicks(long ticks) =>
			WINDOWS_EPOCH_START.AddTicks(ticks).ToLocalTime();

		/// <summary>
		/// Only one comma is removed, so "a,b,," becomes "a,b,", and an empty string is returned
		/// unchanged.
		/// </summary>
		public static string TrimComma(string message) => message.EndsWith(",") switch
		{
			true => message.Substring(0, message.Length - 1),
			false => message
		};

		public static List<string> GetLogFilePaths()
        {
			DirectoryInfo d = new DirectoryInfo(Config.LOGS_DIR_PATH);
			var files = d.GetFiles("*.csv"); 
			return files.Select(m => m.FullName).ToList();
        }

		public static string GetStringFromLogFilePaths(List<string> files)
        {
			StringBuilder builder = new StringBuilder();

			for (int i = 0; i < files.Count; i++)
            {
				int position = files[i].LastIndexOf("\\");
				// For example, "dir\x.csv" at index 0 gives "[0] x.csv"; with no backslash,
				// position is -1 and the whole path is kept.
				builder.Append($"[{i}] {files[i].Substring(position + 1, files[i].Length - position - 1)}\n");
			}

			return builder.ToString();
        }
	}
}
