/*
 * Subscribes to kernel process and file-I/O trace events, runs each one through DataProcessor, and
 * queues the resulting rows in a BlockingCollection until Capture writes them to a CSV file.
 * Callbacks do nothing until Program.GatherData is true and DataProcessor has been assigned, which
 * Commander does after construction. Capture expects GatherData to be false already. It closes the
 * queue to new items, names the file after the first queued event, and writes every row. The file
 * callbacks share the previous file name and operation, so an immediate repeat is dropped.
 */
using CsvHelper;
using ProcessTraceCS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace WMI
{
    /// <summary>
    /// Tags each queued item; Capture writes only the record and ignores the tag.
    /// </summary>
    public enum EventType
    {
        Process,
        File
    }

    public class DataGatherer : IDisposable
    {
        /// <summary>
        /// Each item pairs the event kind with the row and a flag; every Add here passes false, and
        /// Capture reads only Item1.
        /// </summary>
        private BlockingCollection<KeyValuePair<EventType, (WmiEvent, bool)>> BlockingCollection { get; set; }
        private KernelTraceControl KernelTraceControl { get; set; }
        private StreamWriter StreamWriter { get; set; }
        private CsvWriter CsvWriter { get; set; }
        public DataProcessor DataProcessor { get; set; }
        /// <summary>
        /// The last file and operation seen by any file callback, passed by ref so DataProcessor
        /// can drop a repeat; they are updated even when that event is filtered out.
        /// </summary>
        private string previousFileName;
        private string previousFileOperation;
        public DataGatherer()
        {
            this.BlockingCollection = new BlockingCollection<KeyValuePair<EventType, (WmiEvent, bool)>>();
            this.KernelTraceControl = new KernelTraceControl();
            this.KernelTraceControl.EnableProcessTraceEvents();
            this.KernelTraceControl.EnableFileIoEvents();
            this.KernelTraceControl.ProcessStarted += DataGatherer_ProcessStarted;
            this.KernelTraceControl.ProcessStopped += DataGatherer_ProcessStopped;
            this.KernelTraceControl.FileOperation += DataGatherer_FileOperation;
            // Tracing starts here, on its own task, so events flow while the user is still deciding.
            Task.Run(KernelTraceControl.Start);
        }
        
        private void DataGatherer_FileOperation(FileIoEventData obj)
        {
            // Every callback checks the flag so nothing is queued once the user has said Stop, and
            // waits for the DataProcessor that Commander sets just after the constructor.
            if (!Program.GatherData || this.DataProcessor == null)
            {
                return;
            }
            var csvRecord = this.DataProcessor.ProcessFileOperation(
                obj.ProcessId,
                obj.FileName,
                obj.FileOperation,
                ref this.previousFileName,
                ref this.previousFileOperation
            );
            // Null means the row was filtered out: the process is unknown, or the operation
            // repeats.
            if(csvRecord != null)
                this.BlockingCollection.Add(new KeyValuePair<EventType, (WmiEvent, bool)>(EventType.File, (csvRecord, false)));
        }

        private void DataGatherer_ProcessStarted(NtProcessStartData obj)
        {
            if(!Program.GatherData || this.DataProcessor == null)
            {
                return;
            }
            // A start row is kept in ProcHierarchy so that later stops and file operations of that
            // pid can take its caseid.
            var csvRecord = this.DataProcessor.ProcessProcessEvent(
                (int)obj.ParentId,
                (int)obj.ProcessId,
                false,
                 this.DataProcessor.AllHooks.Count
            );
            if (csvRecord != null)
                this.BlockingCollection.Add(new KeyValuePair<EventType, (WmiEvent, bool)>(EventType.Process, (csvRecord, false)));
        }

        private void DataGatherer_ProcessStopped(NtProcessStopData obj)
        {
            if (!Program.GatherData || this.DataProcessor == null)
            {
                return;
            }
            // A stop with no recorded start yields null and is not queued.
            var csvRecord = this.DataProcessor.ProcessProcessEvent(
                (int)obj.ParentId,
                (int)obj.ProcessId,
                true,
                this.DataProcessor.AllHooks.Count
            );
            if (csvRecord != null)
                this.BlockingCollection.Add(new KeyValuePair<EventType, (WmiEvent, bool)>(EventType.Process, (csvRecord, false)));
        }

        public string Capture()
        {
            // Starts the hierarchy-flush loop without waiting for it; Capture goes straight on to
            // drain the queue.
            _ = this.CaptureDataFromCallbacks();
            this.BlockingCollection.CompleteAdding();
            // The first queued event names the file; with an empty queue the current time does, and
            // the log holds only its header.
            var rootProgram = this.BlockingCollection.TryTake(out var wmiEventFirst) ? wmiEventFirst.Value.Item1 : null;
            // For example, a first event with EventTimeStamp 500 gives LOGS_DIR_PATH +
            // "Proc_500.csv".
            var logPath = Config.LOGS_DIR_PATH + "Proc_" + (rootProgram?.EventTimeStamp ?? DateTime.UtcNow.Ticks) + ".csv";
            this.StreamWriter = new StreamWriter(logPath);
            using var csv = new CsvWriter(this.StreamWriter, CultureInfo.InvariantCulture);
            // Passing false turns off quoting, so the header's commas split it into columns.
            csv.WriteField(Config.CSV_HEADER, false);
            csv.NextRecord();
            if (rootProgram != null)
            {
                csv.WriteRecord(rootProgram);
                csv.NextRecord();
            }
            // After CompleteAdding this loop ends once the queue is empty instead of blocking for
            // more items.
            foreach (var wmiEvent in this.BlockingCollection.GetConsumingEnumerable())
            {
                csv.WriteRecord(wmiEvent.Value.Item1);
                csv.NextRecord();
            }
            return logPath;
        }

        private async Task CaptureDataFromCallbacks()
        {
            var writeCount = 0;
            var autoEvent = new AutoResetEvent(false);
            // The first call comes 60 seconds after creation, then every 60 seconds; each call
            // clears ProcHierarchy.
            var timer = new System.Threading.Timer((_) =>
            {
                // Timer task that periodically marks all ProcessEvents in dict as terminated
                this.DataProcessor.FlushProcHierarchyDict();
                autoEvent.Set();
            }, autoEvent, 60 * 1000, 60 * 1000);
            // Keeps running after Stop until ProcHierarchy empties, either through stop events
            // removing entries or through the timer clearing it.
            while (Program.GatherData || this.DataProcessor.ProcHierarchy.Count != 0)
            {
                await Task.Delay(100);
                if (writeCount == Config.FLUSH_PERIOD)
                {
                    writeCount = 0;
                }
            }
            timer.Dispose();
        }

        public void Dispose()
        {
            this.CsvWriter?.DisposeAsync();
            this.StreamWriter?.Dispose();
        }
    }
}
