/*
 * Fixed settings read as static properties. They hold the XES attribute keys used as CSV columns,
 * relative paths for the safe process list, the dataset folder, the combined log and the Python
 * script, and some numeric constants.
 */
namespace InsiderAttackdetector
{
    public class Config
    {
        public static string CASE_ID { get { return "case:concept:name"; } }
        public static string ACTIVITY { get { return "concept:name"; } }
        public static string TIMESTAMP { get { return "time:timestamp"; } }

        /// <summary>
        /// Event ticks count from 1601-01-01, as Windows FILETIME does.
        /// </summary>
        public static long START_DATE_TICKS { get { return new System.DateTime(1601, 1, 1).Ticks; } }

        public static int FLUSH_PERIOD { get { return 10000; } }
        /// <summary>
        /// Yields "case:concept:name,concept:name,time:timestamp" and a newline; rows from
        /// DataProcessor use the same column order.
        /// </summary>
        public static string CSV_HEADER { get { return CASE_ID + "," + ACTIVITY + "," + TIMESTAMP + "\n"; } }

        /// <summary>
        /// These paths resolve against the process's current directory, so the results depend on
        /// where the program is started.
        /// </summary>
        public static string SAFE_PROCESSES_PATH { get { return "../../../../SafeProcesses.txt"; } }
        public static string LOGS_DIR_PATH { get { return "../../../../CurrentDatasets"; } }
        public static string FINAL_LOG_PATH { get { return "../../../FinalLogFile.xes"; } }
        public static string PM4PY_SCRIPT_PATH { get { return "../../../../process_mining_script.py"; } }
    }
}
