using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// The parts watch this machine's processes: tests run one at a time so they don't see each other's.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// A part's built program, started as a user would, in a working folder of the test's own.
    /// </summary>
    internal sealed class Tool : IDisposable
    {
        public static readonly string Repo = FindRepo();
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        private readonly Task reading;

        /// <summary>
        /// A terminal tool runs under `script`, since Console.ReadKey needs one; its session stays
        /// open after the tool ends, so the mining script that it leaves running is not hung up.
        /// </summary>
        public Tool(string part, string workFolder, bool terminal = false, string eventLogDir = null, string path = null)
        {
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var dll = Path.Combine(Repo, part, "src", "bin", configuration, "net10.0", part + ".dll");
            var start = new ProcessStartInfo(terminal ? "script" : "dotnet")
            {
                WorkingDirectory = workFolder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            if (terminal)
                start.ArgumentList.Add("-qfec");
            start.ArgumentList.Add(terminal ? $"dotnet '{dll}'; sleep 60" : dll);
            if (terminal)
                start.ArgumentList.Add("/dev/null");
            if (eventLogDir != null)
                start.Environment["EVENTLOG_DIR"] = eventLogDir;
            if (path != null)
                start.Environment["PATH"] = path + ":" + start.Environment["PATH"];
            process = Process.Start(start);
            reading = Task.Run(() =>
            {
                var buffer = new char[512];
                int count;
                while ((count = process.StandardOutput.Read(buffer)) > 0)
                    lock (output)
                        output.Append(buffer, 0, count);
            });
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public void Type(string text)
        {
            process.StandardInput.Write(text);
            process.StandardInput.Flush();
        }

        public void WaitFor(string text, int times = 1) =>
            Until(() => Output.Split(text).Length > times, $"\"{text}\" in:\n{Output}");

        public string WaitForExit()
        {
            Assert.True(process.WaitForExit(60_000), Output);
            reading.Wait();
            return Output;
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill(true);
        }

        public static void Until(Func<bool> condition, string what)
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "waited in vain for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits for a file that another process writes, until it holds something.
        /// </summary>
        public static string WaitForFile(string file)
        {
            Until(() => File.Exists(file) && new FileInfo(file).Length > 0, file);
            return file;
        }

        /// <summary>
        /// A new folder laid out like a part's tree: the part's folder, and in it the run folder
        /// src/bin/Debug/net10.0 that the paths of Config count from.
        /// </summary>
        public static string NewPartFolder(out string runFolder)
        {
            var root = Directory.CreateTempSubdirectory("security-").FullName;
            runFolder = Directory.CreateDirectory(Path.Combine(root, "src", "bin", "Debug", "net10.0")).FullName;
            return root;
        }

        public static Process Start(string file, params string[] arguments) => Process.Start(file, arguments);

        private static string FindRepo()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!folder.GetFiles("Security.slnx").Any())
                folder = folder.Parent;
            return folder.FullName;
        }
    }
}
