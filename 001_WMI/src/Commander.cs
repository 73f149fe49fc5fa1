/*
 * Runs one console monitoring session. It turns on Program.GatherData, which the DataGatherer
 * trace callbacks check, links a new DataProcessor to a new DataGatherer, and waits for "Stop". It
 * then clears the flag, has Capture write the queued events to a CSV log, and offers to delete
 * files from the logs folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace WMI
{
    public class Commander
    {
        public async Task StartProgram()
        {
            Program.GatherData = true;
            var dataProcessor = new DataProcessor();
            var dataGatherer = new DataGatherer();
            dataGatherer.DataProcessor = dataProcessor;

            Console.WriteLine("Please say \"Start\" to start the data collection, or \"Stop\" to end it.");
            // Tracing is already running, so any input other than "Stop", including "Start", only
            // repeats the prompt.
            var line = await Task.Run(Console.ReadLine);
            while (line != "Stop")
            {
                Console.WriteLine("Please say \"Start\" to start the data collection, or \"Stop\" to end it.");
                line = await Task.Run(Console.ReadLine);
            }

            Program.GatherData = false;
            var logPath = dataGatherer.Capture();
            var files = Helpers.GetLogFilePaths();
            var filesAsString = Helpers.GetStringFromLogFilePaths(files);

            Console.WriteLine($"Log available at {logPath}");
            Console.Write($"\nSelect files to delete: all / none / {filesAsString}");

            // Delete any unneeded files
            line = await Task.Run(Console.ReadLine);
            // A single file is chosen only by typing one of the listed names exactly.
            while (line != "all" && line != "none" && files.IndexOf(line) == -1)
            {
                Console.Write($"\nSelect files to delete: all / none / {filesAsString}");
                line = await Task.Run(Console.ReadLine);
            }

            Console.WriteLine();

            // If the user selected to delete all files
            if (line == "all")
            {
                // This also deletes the log that Capture just wrote, because it sits in the same
                // folder.
                foreach (var file in files)
                {
                    var fi = new FileInfo(Config.LOGS_DIR_PATH + file);
                    fi.Delete();
                }
            }
            // Otherwise
            else if (line != "none")
            {
                var fi = new FileInfo(Config.LOGS_DIR_PATH + line);
                fi.Delete();
            }
        }
    }
}
