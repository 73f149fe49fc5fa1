using System;

namespace WMI
{
    /// <summary>
    /// One CSV row: a property per column of Config.CSV_HEADER, in that order, since CsvHelper writes
    /// the record's properties. A column with no source stays empty.
    /// </summary>
    public class WmiEvent
    {
        public string SystemId { get; set; }
        public int CaseId { get; set; }
        public string Activity { get; set; }
        public DateTime Timestamp => Helpers.GetDateFromTicks(EventTimeStamp);
        /// <summary>
        /// The event's time in ticks; it names the log file.
        /// </summary>
        public long EventTimeStamp { get; set; }
        public string Username { get; set; }
        public int ParentPid { get; set; }
        public int ProcessId { get; set; }
        public bool? IsProcessRoot { get; set; }
        public bool? IsChildOfRoot { get; set; }
        public string ProcessName { get; set; }
        public bool? IsDll { get; set; }
        public string CommandLine { get; set; }
        public string Operation { get; set; }
        public string Drive { get; set; }
        public string Folder { get; set; }
        public string Filename { get; set; }
        public string Extension { get; set; }
        public long? FileSize { get; set; }
        public string FileVersion { get; set; }
    }
}
