/*
 * Exercises the 001_WMI capture end to end and its DataProcessor directly. The end-to-end tests
 * drive the program over its console in a fresh folder and read back the CSV whose path it prints
 * after "Log available at". The unit tests feed DataProcessor made-up pids and check the rows it
 * returns. Rows are split on commas and read by column index, so the indexes used here must follow
 * the order of Config.CSV_HEADER.
 */
extern alias WMI001;

using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WMI001::WMI;
using Xunit;

namespace Security.Tests
{
    public class Part001Tests
    {
        [Fact]
        public void Capture_logs_a_process_its_child_and_its_file_then_deletes_the_chosen_log()
        {
            var root = Tool.NewPartFolder(out _);
            var logs = Directory.CreateDirectory(Path.Combine(root, "WMI-Enforcer", "logs")).FullName;
            File.WriteAllText(Path.Combine(logs, "old.csv"), "");
            var file = Path.Combine(root, "somefile.txt");
            File.WriteAllText(file, "hello\n");

            using var tool = new Tool("001_WMI", Path.Combine(root, "src"));
            tool.WaitFor("Please say");
            tool.Type("Start\n");
            // The trailing "; true" keeps bash from replacing itself with sleep. Sleep therefore
            // runs as bash's child and holds the file open as its stdin, and that open file is
            // what the capture reports as Create.
            var bash = Tool.Start("bash", "-c", $"sleep 1 < {file}; true");
            bash.WaitForExit();
            // The capture polls every 200 ms, so this pause lets it see sleep and bash end before
            // Stop.
            System.Threading.Thread.Sleep(1000);
            tool.Type("Stop\n");
            tool.WaitFor("Select files to delete");
            // An unknown name must bring the delete prompt back a second time before old.csv is
            // taken.
            tool.Type("wrong.csv\n");
            tool.WaitFor("Select files to delete", 2);
            tool.Type("old.csv\n");
            var output = tool.WaitForExit();

            var log = Regex.Match(output, @"Log available at (\S+)").Groups[1].Value;
            Assert.False(File.Exists(Path.Combine(logs, "old.csv")));
            // Columns: system_id,caseid,activity,timestamp,event_time_stamp,username,parent_pid,process_id,
            // is_process_root,is_child_of_root,process_name,is_dll,command_line,operation,drive,folder,
            // filename,extension,file_size,file_version
            var rows = File.ReadAllLines(log).Select(l => l.Split(',')).ToList();
            Assert.Equal(Config.CSV_HEADER, string.Join(",", rows[0]));
            // The parent of bash was running before the capture began, so bash opens a case under
            // its own pid. Sleep's case id therefore equals bash.Id, and sleep is marked as a
            // child of the root.
            var sleep = rows.Single(r => r[2] == "ProcessStart" && r[6] == bash.Id.ToString() && r[10] == "sleep");
            Assert.Equal(bash.Id.ToString(), sleep[1]);
            Assert.Equal("True", sleep[9]);
            Assert.Contains(rows, r => r[2] == "ProcessStop" && r[7] == sleep[7] && r[1] == sleep[1]);
            // somefile.txt holds the six bytes "hello\n", so the folder, filename, extension and
            // size columns read root, somefile.txt, .txt and 6.
            var create = rows.Single(r => r[2] == "Create" && r[7] == sleep[7] && r[16] == "somefile.txt");
            Assert.Equal(new[] { root, "somefile.txt", ".txt", "6" }, create.Skip(15).Take(4));
        }

        [Fact]
        public void Stopping_before_any_event_still_writes_a_log_with_its_header()
        {
            var root = Tool.NewPartFolder(out _);
            Directory.CreateDirectory(Path.Combine(root, "WMI-Enforcer", "logs"));

            using var tool = new Tool("001_WMI", Path.Combine(root, "src"));
            tool.WaitFor("Please say");
            tool.Type("Stop\n");
            tool.WaitFor("Select files to delete");
            tool.Type("none\n");
            var output = tool.WaitForExit();

            var log = Regex.Match(output, @"Log available at (\S+)").Groups[1].Value;
            Assert.Equal(Config.CSV_HEADER, File.ReadAllLines(log).First());
        }

        [Fact]
        public void A_process_joins_its_parents_family_and_its_stop_ends_its_entry()
        {
            var processor = new DataProcessor();
            // The first pid is the parent. 3_900_001 is unknown, so 3_900_002 becomes a root and
            // its pid is the case id that the child and grandchild inherit; only the direct child
            // is flagged as a child of the root.
            var root = processor.ProcessProcessEvent(3_900_001, 3_900_002, false, 0);
            var child = processor.ProcessProcessEvent(3_900_002, 3_900_003, false, 0);
            var grandchild = processor.ProcessProcessEvent(3_900_003, 3_900_004, false, 0);

            Assert.Equal((3_900_002, true, false), (root.CaseId, root.IsProcessRoot, root.IsChildOfRoot));
            Assert.Equal((3_900_002, false, true), (child.CaseId, child.IsProcessRoot, child.IsChildOfRoot));
            Assert.Equal((3_900_002, false, false), (grandchild.CaseId, grandchild.IsProcessRoot, grandchild.IsChildOfRoot));

            var stop = processor.ProcessProcessEvent(3_900_002, 3_900_003, true, 0);
            Assert.Equal(("ProcessStop", 3_900_002), (stop.Activity, stop.CaseId));
            // The stop removed the entry, so a second stop for the same pid yields no row.
            Assert.Null(processor.ProcessProcessEvent(3_900_002, 3_900_003, true, 0));
        }

        [Fact]
        public void File_operations_of_unknown_processes_and_repeats_are_filtered_out()
        {
            var processor = new DataProcessor();
            var file = Path.Combine(Tool.NewPartFolder(out _), "lib.dll");
            File.WriteAllText(file, "abc");
            string previousFile = null, previousOperation = null;
            processor.ProcessProcessEvent(3_900_011, 3_900_012, false, 0);

            // A pid that belongs to no known family gives no row.
            Assert.Null(processor.ProcessFileOperation(3_900_099, "/tmp/other", "Create", ref previousFile, ref previousOperation));
            var row = processor.ProcessFileOperation(3_900_012, file, "Create", ref previousFile, ref previousOperation);
            // lib.dll is flagged as a DLL, and its three bytes "abc" give FileSize 3.
            Assert.Equal((3_900_012, "Create", true, 3L), (row.CaseId, row.Operation, row.IsDll, row.FileSize));
            // A call with the same file and operation as the last one, kept in previousFile and
            // previousOperation, is dropped, while a new operation on that file gives a row again.
            Assert.Null(processor.ProcessFileOperation(3_900_012, file, "Create", ref previousFile, ref previousOperation));
            Assert.NotNull(processor.ProcessFileOperation(3_900_012, file, "Read", ref previousFile, ref previousOperation));
        }
    }
}
