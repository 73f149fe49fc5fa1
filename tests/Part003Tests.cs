/*
 * Checks 003_WMI. A capture logs process starts to a CSV until q is typed and then mines that log.
 * Separately, its Python mining script is run on a fixed log and its exact printed graph is
 * checked.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Security.Tests
{
    public class Part003Tests
    {
        [Fact]
        public void Captures_process_starts_until_q_then_mines_the_log()
        {
            var root = Tool.NewPartFolder(out var runFolder);
            Directory.CreateDirectory(Path.Combine(root, "WMICore", "PM4Py"));
            File.Copy(Path.Combine(Tool.Repo, "003_WMI", "WMICore", "PM4Py", "process_mining.py"), Path.Combine(root, "WMICore", "PM4Py", "process_mining.py"));

            using var tool = new Tool("003_WMI", runFolder);
            tool.WaitFor("(y/n)");
            tool.Type("y\n");
            tool.WaitFor("Type 'q'");
            var sleep = Tool.Start("sleep", "1");
            sleep.WaitForExit();
            // The pause gives the capture time to write sleep's row before q ends it.
            System.Threading.Thread.Sleep(500);
            tool.Type("q\n");
            var output = tool.WaitForExit();

            var log = File.ReadAllLines(Directory.GetFiles(Path.Combine(root, "src", "bin", "Logs")).Single());
            Assert.Equal("ProcessID,ProcessName,StartTime", log[0]);
            Assert.Contains(log, l => l.StartsWith($"{sleep.Id},sleep,"));
            Assert.Matches(@"Start activities:(\r?\n.+)*\r?\nsleep: \d+", output);
        }

        [Fact]
        public void Mining_script_prints_each_directly_follows_pair_with_its_count()
        {
            var log = Path.Combine(Tool.NewPartFolder(out _), "log.csv");
            // Case 1's rows are out of time order. Sorted by time within each case, the traces are
            // explorer, cmd for case 1; explorer, cmd, notepad for case 2; and notepad alone for
            // case 3.
            File.WriteAllText(log, "ProcessID,ProcessName,StartTime\n"
                + "1,cmd,2026-12-01T10:00:02\n1,explorer,2026-12-01T10:00:00\n2,explorer,2026-12-01T10:00:00\n"
                + "2,cmd,2026-12-01T10:00:01\n2,notepad,2026-12-01T10:00:03\n3,notepad,2026-12-01T10:00:00\n");
            var start = new ProcessStartInfo("python") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(Tool.Repo, "003_WMI", "WMICore", "PM4Py", "process_mining.py"));
            start.ArgumentList.Add(log);
            using var python = Process.Start(start);
            var output = python.StandardOutput.ReadToEnd();

            // Hence explorer -> cmd appears twice and cmd -> notepad once. Two traces start with
            // explorer and one with notepad, while one ends with cmd and two end with notepad.
            Assert.Equal("Directly-follows graph:\nexplorer -> cmd: 2\ncmd -> notepad: 1\n"
                + "Start activities:\nexplorer: 2\nnotepad: 1\nEnd activities:\ncmd: 1\nnotepad: 2\n", output);
        }
    }
}
