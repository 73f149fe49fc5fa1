/*
 * Static helpers for tick-to-date conversion, CSV-safe text and the list of log files.
 * GetLogFilePaths returns bare names, which Commander shows, matches against the user's input and
 * joins back onto LOGS_DIR_PATH before deleting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WMI
{
    public static class Helpers
    {
        public static DateTime GetDateFromTicks(long ticks)
        {
            try
            {
                var dt = new DateTime(ticks);
                // Ticks outside DateTime's range make the constructor throw, and the catch then
                // returns the current local time.
                return dt.ToLocalTime();
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error converting {ticks} to date");

                // Just return current time
                return DateTime.Now;
            }
        }

        public static string TrimComma(string message)
        {
            // For example, "a,b" becomes "a b", so the value cannot add an extra CSV column.
            return message.Replace(',', ' ');
        }

        public static List<string> GetLogFilePaths()
        {
            return Directory.GetFiles(Config.LOGS_DIR_PATH).Select(Path.GetFileName).ToList();
        }

        public static string GetStringFromLogFilePaths(List<string> files)
        {
            var filesAsString = string.Empty;
            // For example, ["a.csv", "b.csv"] gives "a.csv / b.csv", and an empty list gives "".
            foreach (var file in files)
            {
                if (filesAsString != string.Empty)
                {
                    filesAsString += " / ";
                }

                filesAsString += file;
            }

            return filesAsString;
        }
    }
}
