/*
 * Runs a console menu until a valid choice is entered, performs that one action and returns.
 * Logging returns the path of the CSV it wrote, and mining hands a CSV path to an external script.
 * Option 2 passes the fresh log straight to mining, while option 3 lets the user pick an existing
 * CSV instead.
 */
using InsiderAttackdetector.PM4Py;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace InsiderAttackdetector
{
	public class Commander
	{
		public async Task StartProgram()
        {
			while (true)
            {
				Console.WriteLine("Choose action:" +
					" \n [1] Start logging" +
					"\n [2] Start logging and Process Mining" +
					"\n [3] Perform Process Mining");

				// Non-numeric input or a number outside 1..3 shows the error and then the menu
				// again.
				if(Int32.TryParse(Console.ReadLine(), out int action) && action <= 3 && action >= 1)
                {
					switch (action)
					{
						case 1:
							await StartLogging();
							return;

						case 2:
							string logPath = await StartLogging();
							RunProcessMining(logPath);
							return;

						case 3:
							var path = GetProcessMiningData();
							if (path != null)
								RunProcessMining(path);
							return;
					}
				}

				Console.WriteLine("Wrong command! Try again.");
			}
		}

		private void RunProcessMining(string logPath)
        {
			Console.WriteLine("Starting Process Mining...");
			PMCommander.RunProcessMining(logPath);
			Console.WriteLine("Finished...");
		}

		private string GetProcessMiningData()
        {
			var logFiles = Helpers.GetLogFilePaths();

			// An empty folder is reported and there is no log to choose.
			if (!logFiles.Any())
			{
				Console.WriteLine("No log files in selected directory!");
				return null;
			}

			var stringFilePaths = Helpers.GetStringFromLogFilePaths(logFiles);

			while (true)
			{
				Console.WriteLine("Choose logfile:\n" + stringFilePaths);

				// The choice is zero-based and matches the printed numbering, so with two files
				// only 0 and 1 are accepted.
				if (Int32.TryParse(Console.ReadLine(), out int action) && action < logFiles.Count && action >= 0)
				{
					return logFiles[action];
				}
				else
				{
					Console.WriteLine("Wrong command! Try again.");
				}
			}
		}

		private async Task<string> StartLogging()
        {
			Console.WriteLine("Initializing logger...");
			string logPath;

			// Disposing the gatherer stops its watchers, and this happens only after Capture has
			// written its final lines.
			using (DataGatherer dataGatherer = new DataGatherer())
			{
				Console.WriteLine("Starting logger...");
				logPath = await dataGatherer.Capture();
				Console.WriteLine("Ending logging...");
			}

			return logPath;
		}
	}
}
