/*
 * Drives the 005_WMI part through logging and mining. One test records process starts while a
 * shell runs two sleeps, then checks that the CSV log ties each start to the test process and that
 * a PNG graph appears. The other test checks mining with no log and with a wrong file index.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Security.Tests
{
    public class Part005Tests
    {
        [Fact]
        public void Logging_then_mining_tags_each_start_with_its_root_process_and_draws_the_graph()
        {
            var root = Tool.NewPartFolder(out var runFolder);
            File.WriteAllText(Path.Combine(root, "SafeProcesses.txt"), "System\n");
            Part004Tests.CopyMiner(root);

            using var tool = Part004Tests.Choose("005_WMI", runFolder, "2");
            tool.WaitFor("Press any key");
            var shell = Tool.Start("sh", "-c", "sleep 1 & sleep 1; wait");
            shell.WaitForExit();
            // Gives the tool time to record the sleeps' starts before q stops logging.
            System.Threading.Thread.Sleep(600);
            tool.Type("q");
            tool.WaitFor("Finished...");

            // Columns: logLineDescription,processName,creationTime,dateId,parentProcessId,processId
            var log = Directory.GetFiles(root, "log-*.csv").Single();
            var lines = File.ReadAllLines(log).Select(l => l.Split(',')).ToList();
            Assert.Equal("logLineDescription,processName,creationTime,dateId,parentProcessId,processId", string.Join(",", lines[0]));
            var testRoot = Environment.ProcessId.ToString();
            // The shell's own row holds the test process id in its parentProcessId column, since
            // the test started the shell.
            Assert.Equal(testRoot, lines.Single(l => l[5] == shell.Id.ToString())[4]);
            Assert.Equal(2, lines.Count(l => l[1] == "sleep" && l[4] == testRoot));
            // The sleeps are children of sh, yet no row names sh as parent: each start is tagged
            // with its root process, here the test process.
            Assert.DoesNotContain(lines, l => l[4] == shell.Id.ToString());
            // log[..^4] drops ".csv", so the graph for log-X.csv is looked for in the folder
            // log-X.
            var picture = File.ReadAllBytes(Tool.WaitForFile(Path.Combine(log[..^4], "dfg.png")));
            // These are the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, picture[..4]);
        }

        [Fact]
        public void Mining_says_when_there_is_no_log_and_asks_again_on_a_wrong_index()
        {
            var root = Tool.NewPartFolder(out var runFolder);
            Part004Tests.CopyMiner(root);
            using (var tool = Part004Tests.Choose("005_WMI", runFolder, "3"))
            {
                tool.WaitFor("No log files in selected directory!");
            }

            File.WriteAllText(Path.Combine(root, "log-a.csv"), "logLineDescription,processName,creationTime,dateId,parentProcessId,processId\n"
                + "procStart,sh,12/01/2026 10:00:00,112,7,10\nprocStart,sleep,12/01/2026 10:00:01,112,7,11\n");
            using (var tool = Part004Tests.Choose("005_WMI", runFolder, "3"))
            {
                tool.WaitFor("log-a.csv");
                // Only one log is listed, at index 0, so 1 is refused and the prompt repeats.
                tool.Type("1\n");
                tool.WaitFor("Wrong command! Try again.");
                tool.Type("0\n");
                Tool.WaitForFile(Path.Combine(root, "log-a", "dfg.png"));
            }
        }
    }
}
