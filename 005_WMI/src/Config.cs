/*
 * Holds static settings: the CSV column names handed to the mining script, the 20-second flush
 * period in milliseconds, and paths resolved from the current directory. Logs and
 * SafeProcesses.txt sit four levels above it, so X\a\b\c\d resolves to X; the script lives in a
 * PM4Py folder three levels up.
 */
using System;
using System.IO;
using System.Linq;

namespace WMI
{
    public class Config
    {
        public static string CASE_ID => "parentProcessId";
        public static string ACTIVITY => "processName";
        public static string TIMESTAMP => "creationTime";

        public static int FLUSH_PERIOD => 20_000;

        public static string CSV_HEADER => "logLineDescription,processName,creationTime,dateId,parentProcessId,processId" + Environment.NewLine;

        public static string SAFE_PROCESSES_PATH => Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.Parent.FullName, "SafeProcesses.txt");

        public static string LOGS_DIR_PATH => Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.Parent.FullName;

        public static string PM4PY_SCRIPT_PATH => 
            Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.GetDirectories("PM4Py").First().FullName, "process_miner.py");
    }
}
