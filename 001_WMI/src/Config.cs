/*
 * Holds the CSV header, the flush period and the file locations. The two paths are built once,
 * when the type is first used, from the parent of the current working directory.
 */
using System;
using System.IO;

namespace WMI
{
    public class Config
    {
        public static string CASE_ID { get; } = "caseid";
        public static string ACTIVITY { get; } = "activity";
        public static string TIMESTAMP { get; } = "timestamp";
        public static int FLUSH_PERIOD { get; } = 1000;
        /// <summary>
        /// Capture writes this unquoted as one field, so its commas separate the header columns.
        /// </summary>
        public static string CSV_HEADER { get; } = "system_id,caseid,activity,timestamp,event_time_stamp,username,parent_pid,process_id,is_process_root,is_child_of_root,process_name,is_dll,command_line,operation,drive,folder,filename,extension,file_size,file_version";
        public static string SAFE_PROCESSES_PATH { get; } = "safeProcesses.csv";

        /// <summary>
        /// The trailing slash lets callers append a bare file name, as Commander and Helpers do.
        /// </summary>
        public static string LOGS_DIR_PATH { get; } =
            Directory.GetParent(Environment.CurrentDirectory)
            + "/WMI-Enforcer/logs/";

        public static string PM4PY_SCRIPT_PATH { get; } =
            Directory.GetParent(Environment.CurrentDirectory)
            + "/WMI-Enforcer/PM4Py/PM4Py.py";
    }
}
