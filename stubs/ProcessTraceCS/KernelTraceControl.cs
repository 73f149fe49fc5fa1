// Stand-in for ProcessTraceCS, the ETW kernel trace library that part 001 is written against; it
// can't be had here and ETW is a Windows host. Start() polls this machine's /proc instead and raises
// the enabled events: a process appearing or disappearing, and a process newly holding a regular file
// open ("Create"). What is already there at Start() is not reported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Stubs;

namespace ProcessTraceCS
{
    public class NtProcessStartData
    {
        public int ParentId { get; set; }
        public int ProcessId { get; set; }
    }

    public class NtProcessStopData
    {
        public int ParentId { get; set; }
        public int ProcessId { get; set; }
    }

    public class FileIoEventData
    {
        public int ProcessId { get; set; }
        public string FileName { get; set; }
        public string FileOperation { get; set; }
    }

    public class KernelTraceControl
    {
        private bool processEvents;
        private bool fileIoEvents;

        public event Action<NtProcessStartData> ProcessStarted;
        public event Action<NtProcessStopData> ProcessStopped;
        public event Action<FileIoEventData> FileOperation;

        public void EnableProcessTraceEvents() => processEvents = true;

        public void EnableFileIoEvents() => fileIoEvents = true;

        /// <summary>
        /// Blocks, raising the enabled events as they happen; a new process's start comes before its files.
        /// </summary>
        public void Start()
        {
            var poller = new ProcPoller();
            var held = HeldFiles(poller.Pids);
            while (true)
            {
                Thread.Sleep(200);
                var (started, stopped) = poller.Next();
                if (processEvents)
                {
                    foreach (var p in started)
                        ProcessStarted?.Invoke(new NtProcessStartData { ParentId = p.ParentPid, ProcessId = p.Pid });
                    foreach (var p in stopped)
                        ProcessStopped?.Invoke(new NtProcessStopData { ParentId = p.ParentPid, ProcessId = p.Pid });
                }
                if (fileIoEvents)
                {
                    var now = HeldFiles(poller.Pids);
                    foreach (var (pid, file) in now.Where(f => !held.Contains(f)))
                        FileOperation?.Invoke(new FileIoEventData { ProcessId = pid, FileName = file, FileOperation = "Create" });
                    held = now;
                }
            }
        }

        /// <summary>
        /// The regular files that the processes hold open, as (pid, full path).
        /// </summary>
        private static HashSet<(int, string)> HeldFiles(IEnumerable<int> pids)
        {
            var held = new HashSet<(int, string)>();
            foreach (var pid in pids)
            {
                try
                {
                    foreach (var fd in Directory.EnumerateFileSystemEntries($"/proc/{pid}/fd"))
                    {
                        var target = new FileInfo(fd).LinkTarget;
                        if (target != null && target.StartsWith('/') && !target.StartsWith("/dev/")
                            && !target.StartsWith("/proc/") && !target.StartsWith("/sys/") && File.Exists(target))
                            held.Add((pid, target));
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // The process ended, or its files are not ours to see.
                }
            }
            return held;
        }
    }
}
