/*
 * Runs the configured Python script on a log path and prints its standard output to the console
 * once the script has closed that output.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace InsiderAttackdetector.PM4Py
{
    public class PMCommander
    {
        public static void RunProcessMining(string logPath)
        {
            string pythonScript = Config.PM4PY_SCRIPT_PATH;
            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = "python";
            // ArgumentList passes each entry separately, so the script path comes first and the
            // log path becomes the script's first argument.
            start.ArgumentList.Add(pythonScript);  // parameters of the .py
            start.ArgumentList.Add(logPath);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;   // redirect the python output 

            using (Process python = Process.Start(start))
            {
                using (StreamReader reader = python.StandardOutput)
                {
                    // Blocks until the script closes its output; standard error is not redirected.
                    string result = reader.ReadToEnd();
                    Console.WriteLine(result);
                }
            }
        }
    }
}
