using EtwHookCS;
using ProcessTraceCS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace WMI
{
    public class DataProcessor
    {
        /// <summary>
        /// pid → the start record of each process seen starting and not yet stopped.
        /// </summary>
        public ConcurrentDictionary<int, WmiEvent> ProcHierarchy { get; } = new ConcurrentDictionary<int, WmiEvent>();

        public List<EtwHook> AllHooks { get; } = new List<EtwHook>();

        public string ProcessFamilyRelationShip(int child, int parent, bool isStop)
        {
            // Example: child 12, parent 4, stopping gives "12 4 True".
            return child + " " + parent + " " + isStop;
        }

        /// <summary>
        /// Forgets every process in the hierarchy, as if all had terminated.
        /// </summary>
        public void FlushProcHierarchyDict() => ProcHierarchy.Clear();

        /// <summary>
        /// A start joins its parent's family when the parent is known, else starts its own; a stop takes
        /// its start's caseid and name. Null when filtered out: the stop of a process never seen starting.
        /// </summary>
        public WmiEvent ProcessProcessEvent(int parentId, int processId, bool isStop, int hooksCount)
        {
            if (isStop)
            {
                if (!ProcHierarchy.TryRemove(processId, out var start))
                    return null;
                var stop = NewEvent(processId, "ProcessStop", start.CaseId);
                stop.ParentPid = parentId;
                stop.ProcessName = start.ProcessName;
                return stop;
            }

            var hasParent = ProcHierarchy.TryGetValue(parentId, out var parent);
            var record = NewEvent(processId, "ProcessStart", hasParent ? parent.CaseId : processId);
            record.ParentPid = parentId;
            record.IsProcessRoot = !hasParent;
            record.IsChildOfRoot = hasParent && parent.IsProcessRoot == true;
            try
            {
                using var process = Process.GetProcessById(processId);
                record.ProcessName = process.ProcessName;
                record.CommandLine = Helpers.TrimComma(process.MainModule?.FileName ?? string.Empty);
            }
            catch (Exception)
            {
                // The process is already gone, or its details are not ours to read.
            }
            ProcHierarchy[processId] = record;
            return record;
        }

        /// <summary>
        /// A row for a file operation of a known process. Null when filtered out: the process is not in
        /// ProcHierarchy, or the same operation on the same file came just before.
        /// </summary>
        public WmiEvent ProcessFileOperation(int processId, string fileName, string operation, ref string previousFileName, ref string previousFileOperation)
        {
            var repeated = fileName == previousFileName && operation == previousFileOperation;
            previousFileName = fileName;
            previousFileOperation = operation;
            if (repeated || !ProcHierarchy.TryGetValue(processId, out var start))
                return null;

            var record = NewEvent(processId, operation, start.CaseId);
            record.ParentPid = start.ParentPid;
            record.ProcessName = start.ProcessName;
            record.Operation = operation;
            record.Drive = Path.GetPathRoot(fileName);
            record.Folder = Path.GetDirectoryName(fileName);
            record.Filename = Path.GetFileName(fileName);
            record.Extension = Path.GetExtension(fileName);
            record.IsDll = record.Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase);
            if (File.Exists(fileName))
            {
                record.FileSize = new FileInfo(fileName).Length;
                record.FileVersion = FileVersionInfo.GetVersionInfo(fileName).FileVersion;
            }
            return record;
        }

        private static WmiEvent NewEvent(int processId, string activity, int caseId) => new WmiEvent
        {
            SystemId = Environment.MachineName,
            CaseId = caseId,
            Activity = activity,
            EventTimeStamp = DateTime.UtcNow.Ticks,
            Username = Environment.UserName,
            ProcessId = processId,
        };
    }
}
