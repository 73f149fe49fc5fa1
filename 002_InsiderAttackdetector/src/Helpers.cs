using System;
using System.Collections.Generic;
using System.IO;

namespace InsiderAttackdetector
{
    public static class Helpers
    {
        public static DateTime GetDateFromTicks(long ticks)
        {
            // Ticks here are 100 ns units: 25,000,000 ticks adds 2.5 seconds to the start date.
            return (new DateTime(Config.START_DATE_TICKS)).AddSeconds((double)ticks / TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// Removes only one trailing comma; an empty string is returned unchanged.
        /// </summary>
        public static string TrimComma(string message)
        {
            if (message.Length > 0 && message[message.Length - 1] == ',')
                message = message.Substring(0, message.Length - 1);

            return message;
        }

        /// <summary>
        /// Writes Config.CSV_HEADER, which ends in a newline, then the content to path.
        /// </summary>
        public static void CreateNewLogFile(string content, string path)
        {
            File.WriteAllText(path, Config.CSV_HEADER + content);
        }

        /// <summary>
        /// Fetches paths for all .csv files in the Config path. 
        /// </summary>
        /// <returns></returns>
        public static List<string> GetLogFilePaths()
        {
            var paths = new List<string>();

            DirectoryInfo dir = new DirectoryInfo(Config.LOGS_DIR_PATH);
            // Matches only the top directory, not subfolders.
            FileInfo[] info = dir.GetFiles("*.csv");

            foreach(FileInfo f in info)
            {
                paths.Add(f.FullName);
            }
            return paths;
        }
     
        /// <summary>
        /// Gets the string to append to the final log file containing all log data. 
        /// </summary>
        /// <param name="files">List of string paths for the log files</param>
        /// <returns>the lines of all files, without their header lines</returns>
        public static string GetStringFromLogFilePaths(List<string> files)
        {
            string output = "";
            
            foreach(string file in files)
            {
                // Each file's first line is treated as its header and dropped.
                string[] lines = File.ReadAllLines(file);
                
                for (int i = 1; i < lines.Length; i++)
                {
                    // Repeated string concatenation, so time grows quadratically with total
                    // dataset size.
                    output += lines[i] + "\n";
                }
            }

            return output;
        }
    }
}
