/*
 * Launches the Python process-mining script on one CSV log. The script path, log path, output
 * folder and the case, activity and timestamp column names are passed as separate arguments.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace WMI.PM4Py
{
    public class PMCommander
    {
        public static void RunProcessMining(string logPath)
        {
            // Both callers pass absolute log paths, so Path.Combine returns the second part
            // unchanged. Removing .csv then gives the output folder, e.g. X\log-a.csv becomes
            // X\log-a.
            var folderToSave = Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.Parent.FullName, logPath.Replace(".csv", ""));

            // prepare arguments for launching python script
            var startInfo = new ProcessStartInfo("python");
            startInfo.ArgumentList.Add(Config.PM4PY_SCRIPT_PATH);
            startInfo.ArgumentList.Add(logPath);
            startInfo.ArgumentList.Add(folderToSave);
            startInfo.ArgumentList.Add(Config.CASE_ID);
            startInfo.ArgumentList.Add(Config.ACTIVITY);
            startInfo.ArgumentList.Add(Config.TIMESTAMP);

            // start process; disposing releases its handle, the script runs on
            using var process = Process.Start(startInfo);
        }
    }
}
