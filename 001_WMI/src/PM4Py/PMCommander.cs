using System.Diagnostics;

namespace WMI.PM4Py
{
    public class PMCommander
    {
        public static void RunProcessMining(string logPath)
        {
            // The script path itself is the executable, so starting relies on the .py file
            // association.
            var proc = new Process
            {
                StartInfo = {
                    FileName = Config.PM4PY_SCRIPT_PATH, 
                    ArgumentList = { logPath }
                }
            };

            // The process is started and not waited on, so mining runs independently of this tool.
            proc.Start();
        }
    }
}
