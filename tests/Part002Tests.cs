/*
 * Checks 002_InsiderAttackdetector. One run merges a CSV dataset with event log records and prints
 * a mined directly-follows graph. A second test feeds records to DataProcessor directly.
 */
extern alias Detector002;

using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Detector002::InsiderAttackdetector;
using Xunit;

namespace Security.Tests
{
    public class Part002Tests
    {
        [Fact]
        public void Merges_the_datasets_with_the_event_logs_less_5156_and_prints_the_mined_graph()
        {
            var root = Tool.NewPartFolder(out var runFolder);
            var events = Directory.CreateDirectory(Path.Combine(root, "events")).FullName;
            // Pid 42 has three Security events, but 5156 is left out of the merged log, so its
            // trace is 4624, then 4634, then 1000 from Application.
            File.WriteAllText(Path.Combine(events, "Security.csv"),
                "4624,42,2026-12-01T10:00:00\n5156,42,2026-12-01T10:00:30\n4634,42,2026-12-01T10:01:00\n");
            File.WriteAllText(Path.Combine(events, "Application.csv"), "1000,42,2026-12-01T10:02:00\n1001,77,2026-12-01T10:03:00\n");
            Directory.CreateDirectory(Path.Combine(root, "CurrentDatasets"));
            File.WriteAllText(Path.Combine(root, "CurrentDatasets", "set.csv"),
                "case:concept:name,concept:name,time:timestamp\n7,Login,2026-12-01T09:00:00\n7,Logout,2026-12-01T09:05:00\n");
            File.Copy(Path.Combine(Tool.Repo, "002_InsiderAttackdetector", "process_mining_script.py"), Path.Combine(root, "process_mining_script.py"));

            using var tool = new Tool("002_InsiderAttackdetector", runFolder, eventLogDir: events);
            var output = tool.WaitForExit();

            var log = File.ReadAllLines(Path.Combine(root, "src", "FinalLogFile.xes"));
            Assert.Equal("case:concept:name,concept:name,time:timestamp", log[0]);
            Assert.Equal(new[] { "7,Login,2026-12-01T09:00:00", "7,Logout,2026-12-01T09:05:00" }, log[1..3]);
            // Event rows follow the dataset rows in no fixed order, so only their "pid,id,"
            // prefixes are compared, after sorting.
            Assert.Equal(new[] { "42,1000,", "42,4624,", "42,4634,", "77,1001," }, Array.ConvertAll(log[3..], l => l[..8]).Order());
            // Each event row is "pid,id," plus a 27-character round-trip time and a newline, which
            // makes 36 characters, and four rows give 144.
            Assert.Contains("Gathered size: 144", output);
            // There are exactly three edges: 4624 -> 4634 and 4634 -> 1000 from pid 42, and Login
            // -> Logout from case 7. Pid 77 has one event and so adds no edge.
            Assert.Matches(@"Directly-follows graph:\r?\n(.+ -> .+: 1\r?\n){3}Start activities:", output);
            Assert.Contains("4624 -> 4634: 1", output);
            Assert.Contains("4634 -> 1000: 1", output);
            Assert.Contains("Login -> Logout: 1", output);
        }

        [Fact]
        public void Each_record_from_either_reader_becomes_one_row_until_the_rows_are_taken()
        {
            var processor = new DataProcessor();
            processor.AddNewRecord(new EventRecord { Id = 4624, ProcessId = 42, TimeCreated = new DateTime(2026, 12, 1, 10, 0, 0) });
            Assert.Equal("42,4624,2026-12-01T10:00:00.0000000\n", processor.GetCSVAndClear());
            Assert.Equal("", processor.GetCSVAndClear());

            // All 2000 records added from parallel threads must come back as rows, with none lost.
            Parallel.For(0, 2000, i => processor.AddNewRecord(new EventRecord { Id = 1, ProcessId = i, TimeCreated = DateTime.Now }));
            Assert.Equal(2000, processor.GetCSVAndClear().Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        }
    }
}
