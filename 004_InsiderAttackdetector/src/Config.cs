/*
 * Holds fixed settings used across the program: the CSV column names, the flush interval, and
 * paths found by walking up from the working directory.
 */
using System;
using System.IO;
using System.Linq;

namespace InsiderAttackdetector
{
	public class Config
	{
		public static string CASE_ID => "parentProcessId";
		public static string ACTIVITY => "processName";
		public static string TIMESTAMP => "creationTime";

		/// <summary>
		/// The value is in milliseconds, so the flush task waits 20 seconds between flushes.
		/// </summary>
		public static int FLUSH_PERIOD => 20000;

		public static string CSV_HEADER =>
			"logLineDescription,processName,creationTime,parentProcessId,processId"
			+ Environment.NewLine;

		public static string SAFE_PROCESSES_PATH
        {
			get
            {
				// For a working directory A/B/C/D/E, GetParent gives D and the three Parent steps
				// give A.
				DirectoryInfo parent = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.Parent;
				return Path.Combine(parent.FullName, "SafeProcesses.txt");
			}
        }

		public static string LOGS_DIR_PATH
		{
			get
			{
				DirectoryInfo parent = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.Parent;
				return parent.FullName;
			}
		}

		public static string PM4PY_SCRIPT_PATH
		{
			get
			{
				// This stops one level lower than the paths above, and First throws if no PM4Py
				// folder exists there.
				DirectoryInfo parent = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent;
				var pm4pyDirectory = parent.GetDirectories("PM4Py").First();
				return Path.Combine(pm4pyDirectory.FullName, "process_miner.py");
			}
		}
	}
}
