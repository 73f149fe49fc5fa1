/*
 * Runs one detection pass. It captures rows from the event logs, then writes the header-stripped
 * rows of the dataset CSV files followed by the captured rows into one log file. It then hands
 * that file's path to the Python process mining step.
 */
using System;
using System.Threading.Tasks;
using InsiderAttackdetector.PM4Py;

namespace InsiderAttackdetector
{
    public class Commander
    {
        public async Task StartProgram()
        {
            var csvData = await GatherData();
            
            Console.WriteLine($"Data gathering complete. Gathered size: {csvData.Length}");

            var paths = Helpers.GetLogFilePaths();
            var logData = Helpers.GetStringFromLogFilePaths(paths);

            // The header is added once by CreateNewLogFile, so neither source may carry its own
            // header line.
            Helpers.CreateNewLogFile(logData + csvData, Config.FINAL_LOG_PATH);

            PMCommander.RunProcessMining(Config.FINAL_LOG_PATH);
        }

        private async Task<string> GatherData()
        {
            // Disposing sets the gatherer's capture flag false, which stops any reader loop still
            // running once Capture returns.
            using var gatherer = new DataGatherer();
            gatherer.DataProcessor = new DataProcessor();

            return await gatherer.Capture();
        }
    }
}
