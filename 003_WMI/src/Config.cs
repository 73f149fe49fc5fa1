/*
 * Holds settings shared by capture and mining: event property names, the flush interval, and
 * relative paths resolved against the working directory.
 */
using System.Runtime.CompilerServices;

namespace WMI
{
    public class Config
    {
        public static string CASE_ID => "ProcessID";
        public static string ACTIVITY => "ProcessName";
        public static string TIMESTAMP => "StartTime";
        /// <summary>
        /// Milliseconds, so the consumer drains the queue every five seconds.
        /// </summary>
        public static int FLUSH_PERIOD => 5000;
        public static string CSV_HEADER => $"{CASE_ID},{ACTIVITY},{TIMESTAMP}";
        public static string SAFE_PROCESSES_PATH => "../../../../Config/safe_processes.txt";
        public static string LOGS_DIR_PATH => "../../Logs";
        public static string PM4PY_SCRIPT_PATH => "../../../../WMICore/PM4Py/process_mining.py";

    }
}
