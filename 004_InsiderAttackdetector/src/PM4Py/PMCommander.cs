/*
 * Starts the python mining script with the log path, an output folder and the three column names,
 * and returns without waiting for it to finish.
 */
using System.Diagnostics;
using System.IO;

namespace InsiderAttackdetector.PM4Py
{
	public class PMCommander
    {
		public static void RunProcessMining(string logPath)
        {
			// Log paths reaching here are absolute, so Path.Combine returns the log path itself,
			// and the folder is that path with ".csv" removed.
			var folderToSave = Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.Parent.FullName, logPath.Replace(".csv", "") );
			var startInfo = new ProcessStartInfo("python");
			startInfo.ArgumentList.Add(Config.PM4PY_SCRIPT_PATH);
			startInfo.ArgumentList.Add(logPath);
			startInfo.ArgumentList.Add(folderToSave);
			startInfo.ArgumentList.Add(Config.CASE_ID);
			startInfo.ArgumentList.Add(Config.ACTIVITY);
			startInfo.ArgumentList.Add(Config.TIMESTAMP);
			using var process = Process.Start(startInfo);
		}
    }
}
