// Stand-in for System.Diagnostics.EventLog's event log reader, which needs the Windows Event Log: the
// members that part 002 calls. The events of log L are the lines "EventID,ProcessID,TimeCreated" of
// the file L.csv in the folder that the environment variable EVENTLOG_DIR names; a log with no file
// has none. A query's EventID=N and EventID!=N conditions are honoured.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2,
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType) : this(path, pathType, null)
        {
        }

        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        internal string Path { get; }
        internal string Query { get; }
    }

    public class EventRecord
    {
        public int Id { get; init; }
        public int? ProcessId { get; init; }
        public DateTime? TimeCreated { get; init; }
    }

    public class EventLogReader : IDisposable
    {
        private readonly IEnumerator<EventRecord> records;

        public EventLogReader(EventLogQuery eventQuery)
        {
            var folder = Environment.GetEnvironmentVariable("EVENTLOG_DIR");
            var file = folder == null ? null : Path.Combine(folder, eventQuery.Path + ".csv");
            var conditions = Regex.Matches(eventQuery.Query ?? "", @"EventID\s*(!?=)\s*(\d+)");
            records = (File.Exists(file) ? File.ReadLines(file) : Enumerable.Empty<string>())
                .Select(Parse)
                .Where(r => r != null && conditions.All(c => (r.Id == int.Parse(c.Groups[2].Value)) == (c.Groups[1].Value == "=")))
                .GetEnumerator();
        }

        /// <summary>
        /// The next record, or null at the end of the log.
        /// </summary>
        public EventRecord ReadEvent() => records.MoveNext() ? records.Current : null;

        public void Dispose() => records.Dispose();

        private static EventRecord Parse(string line)
        {
            var fields = line.Split(',');
            // A line whose EventID is no number (a header, a blank line) holds no event.
            if (fields.Length < 3 || !int.TryParse(fields[0], out var id))
                return null;
            return new EventRecord
            {
                Id = id,
                ProcessId = int.TryParse(fields[1], out var pid) ? pid : null,
                TimeCreated = DateTime.TryParse(fields[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time) ? time : null,
            };
        }
    }
}
