using System.Diagnostics;

namespace WMI.PM4Py
{
    public class PMCommander
    {
        public static void RunProcessMining(string logPath)
        {
            // The script is run by "python", found through PATH, with the log path as its argument.
            using var proc = new Process
            {
                StartInfo = {
                    FileName = "python",
                    ArgumentList = { Config.PM4PY_SCRIPT_PATH, logPath }
                }
            };

            // The process is started and not waited on, so mining runs independently of this tool.
            proc.Start();
        }
    }
}
