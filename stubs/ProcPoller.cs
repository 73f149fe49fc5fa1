// Part of the stand-ins in stubs/, not a library of its own: it reads this machine's processes from
// /proc, where the ETW (ProcessTraceCS) and WMI (System.Management) stand-ins look for what starts
// and stops.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Stubs
{
    internal sealed class ProcInfo
    {
        public int Pid, ParentPid, Session, Uid;
        public long StartTime;
        public string Name;
    }

    internal sealed class ProcPoller
    {
        private Dictionary<int, ProcInfo> known = Read(new Dictionary<int, ProcInfo>());

        public IEnumerable<int> Pids => known.Keys;

        /// <summary>
        /// The processes started since the last call, parents before their children, and those gone.
        /// </summary>
        public (List<ProcInfo> Started, List<ProcInfo> Stopped) Next()
        {
            var now = Read(known);
            var started = now.Values.Where(p => !known.ContainsKey(p.Pid)).OrderBy(p => p.StartTime).ThenBy(p => p.Pid).ToList();
            var stopped = known.Values.Where(p => !now.ContainsKey(p.Pid)).ToList();
            known = now;
            return (started, stopped);
        }

        /// <summary>
        /// The processes now running; those already known are taken over, only new ones are read.
        /// </summary>
        private static Dictionary<int, ProcInfo> Read(Dictionary<int, ProcInfo> known)
        {
            var processes = new Dictionary<int, ProcInfo>();
            foreach (var dir in Directory.EnumerateDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(dir), out var pid))
                    continue;
                if (known.TryGetValue(pid, out var seen))
                {
                    processes[pid] = seen;
                    continue;
                }
                try
                {
                    // "pid (name) state ppid pgrp session ...", the start time being the 22nd field.
                    var stat = File.ReadAllText(dir + "/stat");
                    var open = stat.IndexOf('(');
                    var close = stat.LastIndexOf(')');
                    var fields = stat.Substring(close + 2).Split(' ');
                    var uid = File.ReadLines(dir + "/status").First(l => l.StartsWith("Uid:")).Split('\t')[1];
                    processes[pid] = new ProcInfo
                    {
                        Pid = pid,
                        Name = stat.Substring(open + 1, close - open - 1),
                        ParentPid = int.Parse(fields[1]),
                        Session = int.Parse(fields[3]),
                        StartTime = long.Parse(fields[19]),
                        Uid = int.Parse(uid),
                    };
                }
                catch (IOException)
                {
                    // The process ended while it was read.
                }
            }
            return processes;
        }
    }
}
