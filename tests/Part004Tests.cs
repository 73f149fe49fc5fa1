/*
 * Checks 004_InsiderAttackdetector through its menu, run in a terminal. Logging writes process
 * starts to a log-*.csv in the run folder and leaves out names listed in SafeProcesses.txt. Mining
 * turns a chosen log into a dfg.png inside a folder named after the log. A unit test follows
 * DataProcessor's family ids as processes start and stop.
 */
extern alias Detector004;

using System.IO;
using System.Linq;
using Detector004::InsiderAttackdetector;
using Xunit;

namespace Security.Tests
{
    public class Part004Tests
    {
        [Fact]
        public void Logging_then_mining_logs_a_new_process_but_no_safe_one_and_draws_the_graph()
        {
            var root = Tool.NewPartFolder(out var runFolder);
            // tail is listed as safe, so its start must not be logged, while sleep's start must
            // be.
            File.WriteAllText(Path.Combine(root, "SafeProcesses.txt"), "System,tail\n");
            CopyMiner(root);

            using var tool = Choose("004_InsiderAttackdetector", runFolder, "2");
            tool.WaitFor("Press 'q'");
            using var tail = Tool.Start("tail", "-f", "/dev/null");
            var sleep = Tool.Start("sleep", "2");
            // The terminal ends lines with \r\n. Seeing the row that ends in sleep's pid shows its
            // start was logged before q is pressed.
            tool.WaitFor($",{sleep.Id}\r\n");
            System.Threading.Thread.Sleep(600);
            // q is typed with no newline, as a single key press.
            tool.Type("q");
            tool.WaitFor("Finished...");
            tail.Kill();

            var log = Directory.GetFiles(root, "log-*.csv").Single();
            var lines = File.ReadAllLines(log);
            Assert.Equal("logLineDescription,processName,creationTime,parentProcessId,processId", lines[0]);
            Assert.Matches($@"^procStart,sleep,[^,]+,-?\d+,{sleep.Id}$", lines.Single(l => l.EndsWith($",{sleep.Id}")));
            Assert.DoesNotContain(lines, l => l.EndsWith($",{tail.Id}"));
            // The picture goes beside the log, in a folder named like the log without ".csv", and
            // it must begin with the PNG signature.
            var picture = File.ReadAllBytes(Tool.WaitForFile(Path.Combine(log[..^4], "dfg.png")));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, picture[..4]);
        }

        [Fact]
        public void Mining_asks_again_on_a_wrong_index_and_draws_the_edges_of_the_chosen_log()
        {
            var root = Tool.NewPartFolder(out var runFolder);
            CopyMiner(root);
            using (var empty = Choose("004_InsiderAttackdetector", runFolder, "3"))
            {
                empty.WaitFor("No log files in selected directory!");
                System.Threading.Thread.Sleep(500);
                // With no log files, the program must not go on to ask for one.
                Assert.DoesNotContain("Choose logfile", empty.Output);
            }

            // Rows under parent 7 and parent 8 form the two traces, as the expected counts show:
            // explorer -> cmd comes from both, and cmd -> notepad comes from parent 8 only.
            File.WriteAllText(Path.Combine(root, "log-a.csv"), "logLineDescription,processName,creationTime,parentProcessId,processId\n"
                + "procStart,cmd,12/01/2026 10:00:02,7,11\nprocStart,explorer,12/01/2026 10:00:00,7,10\n"
                + "procStart,explorer,12/01/2026 10:00:00,8,20\nprocStart,cmd,12/01/2026 10:00:01,8,21\n"
                + "procStart,notepad,12/01/2026 10:00:03,8,22\n");
            // A dot that writes the graph's DOT text itself in place of the picture, so that its edges can be read.
            var bin = Directory.CreateDirectory(Path.Combine(root, "bin")).FullName;
            // The script takes the file named after -o, writes stdin to a .part file and then
            // renames it, so the graph file appears only once it is complete.
            File.WriteAllText(Path.Combine(bin, "dot"), "#!/bin/sh\nwhile [ $# -gt 0 ]; do [ \"$1\" = -o ] && out=$2; shift; done\ncat > \"$out.part\" && mv \"$out.part\" \"$out\"\n");
            File.SetUnixFileMode(Path.Combine(bin, "dot"), UnixFileMode.UserRead | UnixFileMode.UserExecute);

            using var tool = Choose("004_InsiderAttackdetector", runFolder, "3", bin);
            tool.WaitFor("log-a.csv");
            tool.Type("1\n");
            // With one log listed, 1 is out of range and is refused, while 0 picks log-a.csv.
            tool.WaitFor("Wrong command! Try again.");
            tool.Type("0\n");

            var graph = File.ReadAllText(Tool.WaitForFile(Path.Combine(root, "log-a", "dfg.png")));
            // Lines with @@ nodes, such as @@start, are left out, so only the sorted edges between
            // activities remain.
            var edges = graph.Split('\n').Where(l => l.Contains("->") && !l.Contains("@@")).Order();
            Assert.Equal(new[] { "\"cmd\" -> \"notepad\" [label=\"1\"];", "\"explorer\" -> \"cmd\" [label=\"2\"];" }, edges);
            Assert.Contains("\"@@start\" -> \"explorer\" [label=\"2\"];", graph);
        }

        [Fact]
        public void Descendants_share_their_roots_family_id_until_they_stop()
        {
            var processor = new DataProcessor();
            // 11 opens a new family that its unknown parent 10 also joins, since 13 under parent
            // 10 later gets the same id.
            var family = processor.ProcessFamilyRelationShip(11, 10, false).Split(',')[0];

            Assert.Equal($"{family},12", processor.ProcessFamilyRelationShip(12, 11, false));
            Assert.Equal($"{family},13", processor.ProcessFamilyRelationShip(13, 10, false));
            Assert.Equal("", processor.ProcessFamilyRelationShip(12, 11, true));
            // 12 was removed by its stop, so when it comes back under the unknown parent 30 it
            // starts a new family.
            Assert.NotEqual(family, processor.ProcessFamilyRelationShip(12, 30, false).Split(',')[0]);
            // The root 10 never stopped, and its id comes back for a new process.
            Assert.NotEqual(family, processor.ProcessFamilyRelationShip(10, 40, false).Split(',')[0]);
        }

        /// <summary>
        /// 004's or 005's menu, in a terminal, with the action chosen.
        /// </summary>
        internal static Tool Choose(string part, string runFolder, string action, string path = null)
        {
            var tool = new Tool(part, runFolder, terminal: true, path: path);
            tool.WaitFor("[3] Perform Process Mining");
            tool.Type(action + "\n");
            return tool;
        }

        internal static void CopyMiner(string root)
        {
            Directory.CreateDirectory(Path.Combine(root, "src", "PM4Py"));
            File.Copy(Path.Combine(Tool.Repo, "004_InsiderAttackdetector", "src", "PM4Py", "process_miner.py"), Path.Combine(root, "src", "PM4Py", "process_miner.py"));
        }
    }
}
