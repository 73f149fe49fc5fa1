/*
 * Runs the console menu: a valid choice of 1 to 3 performs one action and StartProgram returns,
 * while any other input re-prompts. Options 1 and 2 run a capture, and option 2 then passes the
 * new CSV path to process mining. Option 3 lists the CSV files in the logs directory and mines the
 * one picked by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WMI.PM4Py;

namespace WMI
{
    public class Commander
    {
        public void StartProgram()
        {
            while (true)
            {
                Console.WriteLine("Choose action: \n" +
                                " [1] Start logging\n" +
                                " [2] Start logging and Process Mining\n" +
                                " [3] Perform Process Mining");

                var command = Console.ReadLine();
                if (int.TryParse(command, out int result) && result <= 3 && result >= 1)
                {
                    switch (result)
                    {
                        case 1:
                            StartLogging();
                            break;
                        case 2:
                            StartLogging(true);
                            break;
                        case 3:
                            PerformProcessMining();
                            break;
                    }

                    // Returning after one action ends the program, because Main does nothing after
                    // StartProgram.
                    return;
                }

                Console.WriteLine("Wrong command! Try again.");
            }
        }

        private void PerformProcessMining()
        {
            var logFiles = GetLogFilePaths();
            if (!logFiles.Any())
            {
                Console.WriteLine("No log files in selected directory!");
                return;
            }

            var message = GetStringFromLogFilePaths(logFiles);

            while (true)
            {
                Console.WriteLine("Choose logfile:\n" +
                    message);

                var command = Console.ReadLine();
                // Indices are zero-based, matching the numbers printed by
                // GetStringFromLogFilePaths.
                if (int.TryParse(command, out int result) && result < logFiles.Count && result >= 0)
                {
                    PMCommander.RunProcessMining(logFiles[result]);

                    return;
                }

                Console.WriteLine("Wrong command! Try again.");
            }
        }

        private string GetStringFromLogFilePaths(List<string> files)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < files.Count; i++)
            {
                // Only the name after the last backslash is shown, so C:\logs\log-a.csv displays
                // as [0] log-a.csv; with no backslash, LastIndexOf gives -1 and the whole path is
                // shown.
                var lastIndexOfBackslash = files[i].LastIndexOf("\\");
                builder.Append($"[{i}] {files[i].Substring(lastIndexOfBackslash + 1, files[i].Length - lastIndexOfBackslash - 1)}\n");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Searches the top level only; any .csv file in that directory is listed, not just capture
        /// logs.
        /// </summary>
        private List<string> GetLogFilePaths() => Directory.GetFiles(Config.LOGS_DIR_PATH, "*.csv").ToList();

        private async void StartLogging(bool applyProcessMining = false)
        {
            Console.WriteLine("Initializing logger...");
            string logPath;
            // The using block stops the watcher before mining starts, and logPath is copied out so
            // it is still available after disposal.
            using (CaptureInitializer captureInitializer = new CaptureInitializer())
            {
                Console.WriteLine("Starting logger...");
                logPath = captureInitializer.Capture();
                Console.WriteLine("Ending logging...");
            }

            if (applyProcessMining)
            {
                Console.WriteLine("Starting Process Mining...");
                PMCommander.RunProcessMining(logPath);
                Console.WriteLine("Finished...");
            }
        }
    }
}
