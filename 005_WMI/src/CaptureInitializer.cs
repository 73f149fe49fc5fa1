/*
 * Records Windows process-creation events from WMI into a CSV log that later feeds process mining.
 * The constructor loads the excluded-process names, builds the event watchers and writes the CSV
 * header. Capture then starts the process-start watcher and a background loop that flushes the
 * buffer every configured period, and keeps going until the user presses q.
 * GetMessageAllAttributes turns each event into one CSV line, which is appended to the shared log
 * buffer under its lock, and FlushLog empties that buffer into the file. The parentship map links
 * each recorded process to the root id at which its chain was first seen, and that root fills the
 * case id column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using WMI.PM4Py;

namespace WMI
{
    public class CaptureInitializer : IDisposable
    {        
        /// <summary>
        /// WMI TIME_CREATED counts 100-nanosecond intervals from this UTC instant, the same unit as
        /// DateTime ticks, so the value can be added directly.
        /// </summary>
        private readonly DateTime WINDOWS_EPOCH_START = new DateTime(1601, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Touched by the WMI callback threads and by the flush task, so the start and stop
        /// handlers and FlushLog lock on this object.
        /// </summary>
        private StringBuilder log = new StringBuilder();
        /// <summary>
        /// Evaluated once per instance: a GUID plus the local time names a fresh file for each
        /// capture, so two runs started in the same second still get separate files.
        /// </summary>
        private string filePathForLog = Path.Combine(Config.LOGS_DIR_PATH, $"log-{Guid.NewGuid()}-{DateTime.UtcNow.ToLocalTime().ToString("yyyyMMdd--HH-mm-ss")}.csv");

        /// <summary>
        /// Filled from the first line of SafeProcesses.txt; an event is dropped when one of its
        /// property values equals an entry exactly.
        /// </summary>
        private List<string> safeProcesses = new List<string>();
        private List<string> unwantedProperties = new List<string> { "SessionID", "ThreadID", "ExitStatus" };

        private ManagementEventWatcher processStartTrace;
        private string processStartTraceQuery = "SELECT * FROM Win32_ProcessStartTrace";

        private ManagementEventWatcher processStopTrace;
        private string processStopTraceQuery = "SELECT * FROM Win32_ProcessStopTrace";

        private ManagementEventWatcher moduleLoadTrace;
        private string moduleLoadTraceQuery = "SELECT * FROM Win32_ModuleLoadTrace";

        private ManagementEventWatcher systemTrace;
        private string systemTraceQuery = "SELECT * FROM Win32_SystemTrace";

        private ManagementEventWatcher NTLogEvent;
        private string NTLogEventQuery = "SELECT * FROM Win32_NTLogEvent";

        /// <summary>
        /// Maps a process id to the root id used as its case id; the parent id of a chain's first
        /// seen process maps to itself.
        /// </summary>
        private Dictionary<int, int> parentship = new Dictionary<int, int>();

        public CaptureInitializer()
        {
            // The safe list is loaded before any watcher exists, and the header is written before
            // any flush can append data.
            InitializeWindowsProcesses();
            InitializeWatchers();
            InitializeLogFile();
        }

        public string Capture()
        {
            // Events start arriving here; the flush loop then runs on the thread pool and is not
            // awaited.
            StartWatchers();
            Task.Run(async () => await InitiateFlush());
            Console.WriteLine("Press any key to exit!");

            // Only q ends the capture; any other key is followed by a five-second pause before the
            // next key is read.
            while (Console.ReadKey().KeyChar != 'q')
                Thread.Sleep(5000);

            // Lines buffered since the flush task's last pass are written before returning.
            FlushLog().Wait();
            // The returned path lets the caller pass this capture's CSV straight to process
            // mining.
            return filePathForLog;
        }

        private void InitializeWatchers()
        {
            processStartTrace = GetEventWatcher(processStartTraceQuery, ProcessStart_EventArrived);
            processStopTrace = GetEventWatcher(processStopTraceQuery, ProcessStop_EventArrived);
        }

        private void StartWatchers()
        {
            processStartTrace.Start();
        }

        private void StopWatchers()
        {
            processStartTrace.Stop();
        }

        /// <summary>
        /// Creates an unstarted watcher for the WQL event query and subscribes the handler; once
        /// Start is called, events are delivered on threads other than the caller's.
        /// </summary>
        private ManagementEventWatcher GetEventWatcher(string query, EventArrivedEventHandler eventHandler)
        {
            ManagementEventWatcher processTrace = new ManagementEventWatcher(
                new WqlEventQuery(query));
            processTrace.EventArrived += eventHandler;

            return processTrace;
        }

        // Event Handlers
        private void ProcessStop_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (GetMessageAllAttributes(e, out var message))
            {
                lock (log)
                    log.Append($"procStop,{message}{Environment.NewLine}");
                Console.WriteLine("Process stopped: " + message);
            }
        }

        private void ProcessStart_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (GetMessageAllAttributes(e, out var message))
            {
                // The procStart tag fills the logLineDescription column, ahead of the fields built
                // from the event.
                lock (log)
                    log.Append($"procStart,{message}{Environment.NewLine}");
                Console.WriteLine("Process started: " + message);
            }
        }

        private void ModuleLoad_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (GetMessageAllAttributes(e, out var message))
            {
                log.Append($"moduleLoad,{message}{Environment.NewLine}");
                Console.WriteLine("moduleLoad: " + message);
            }
        }

        private void System_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (GetMessageAllAttributes(e, out var message))
            {
                log.Append($"system,{message}{Environment.NewLine}");
                Console.WriteLine("system: " + message);
            }
        }

        private void NTLog_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (GetMessageAllAttributes(e, out var message))
            {
                log.Append($"NTlog,{message}{Environment.NewLine}");
                Console.WriteLine("NTLog: " + message);
            }
        }

        private string GetMessage(EventArrivedEventArgs e) => string.Join(",",
                new List<object>
                {
                     e.NewEvent.Properties["ProcessName"].Value,
                     e.NewEvent.Properties["ProcessID"].Value,
                     new DateTime(Int64.Parse(e.NewEvent.Properties["TIME_CREATED"].Value.ToString())).ToString("yyyyMMdd--HH-mm-ss")
                });

        /// <summary>
        /// Builds the CSV fields in the order the event enumerates its properties, then appends the
        /// case id and the process id. It returns false and leaves message empty when any property
        /// value names a safe process.
        /// </summary>
        private bool GetMessageAllAttributes(EventArrivedEventArgs e, out string message)
        {
            StringBuilder messageBuilder = new StringBuilder();
            message = "";

            // Stays -1 if the event lacks the property, and in that case -1 becomes the recorded
            // root.
            int parentId = -1;
            int processId = -1;

            foreach (PropertyData prop in e.NewEvent.Properties)
            {
                if (prop.Name == "ParentProcessID")
                {
                    parentId = int.Parse(prop.Value.ToString());
                }
                else if (prop.Name == "ProcessID")
                {
                    processId = int.Parse(prop.Value.ToString());
                }
                else
                {
                    if (unwantedProperties.Contains(prop?.Name))
                    {
                        continue;
                    }

                    // Every remaining value is compared, not just the name, and the match must be
                    // exact: a list entry written as " a.exe" with a leading space never matches
                    // a.exe.
                    if (safeProcesses.Contains(prop.Value?.ToString()))
                    {
                        return false;
                    }

                    if (prop.Name == "TIME_CREATED")
                    {
                        // Example: ticks 0 give 1601-01-01 00:00 UTC, shown in local time.
                        var time = GetDateFromTicks(Int64.Parse(prop.Value.ToString()));
                        messageBuilder.Append($"{time},");
                        // dateId joins day then month without padding: 5 March gives 53, and 15
                        // March gives 153.
                        messageBuilder.Append($"{time.Day}{time.Month},");
                    }
                    else if (prop.IsArray)
                    {
                        if (prop.Name == "Sid")
                        {
                        }
                    }
                    else
                    {
                        messageBuilder.Append($"{prop.Value},");
                    }
                }
            }

            int root;
            // Example: PID 100 with unseen parent 4 stores 100→4 and 4→4 and writes 4,100; a later
            // PID 200 with parent 100 finds root 4, stores 200→4 and writes 4,200.
            if (parentship.TryGetValue(parentId, out root))
            {
                // The indexer overwrites any earlier entry, so a reused PID takes its new root
                // instead of throwing.
                parentship[processId] = root;
                messageBuilder.Append($"{root},{processId}");
            }
            else
            {
                parentship[processId] = parentId;
                parentship[parentId] = parentId;
                messageBuilder.Append($"{parentId},{processId}");
            }
            

            message = messageBuilder.ToString();

            if (message.EndsWith(','))
            {
                message = message.Substring(0, message.Length - 1);
            }

            return true;
        }

        /// <summary>
        /// Adds the FILETIME ticks to the 1601 origin and converts the result to local time for the
        /// CSV.
        /// </summary>
        private DateTime GetDateFromTicks(long ticks) => WINDOWS_EPOCH_START.AddTicks(ticks).ToLocalTime();


        /// <summary>
        /// The buffer is read and cleared under its lock, so text appended meanwhile waits for the
        /// next flush.
        /// </summary>
        private async Task FlushLog()
        {
            string lines;
            lock (log)
            {
                lines = log.ToString();
                log.Clear();
            }
            // Appends rather than overwrites, so the header and earlier flushes stay; an empty
            // buffer adds nothing.
            await File.AppendAllTextAsync(filePathForLog, lines);
        }
        private async Task InitiateFlush()
        {
            while (true)
            {
                Console.WriteLine($"Saving log start: {DateTime.UtcNow}");
                await FlushLog();
                Console.WriteLine($"Saving log end: {DateTime.UtcNow}");
                // The loop never exits, so it flushes every FLUSH_PERIOD milliseconds (20 s);
                // Thread.Sleep blocks the pool thread instead of awaiting.
                Thread.Sleep(Config.FLUSH_PERIOD);
            }
        }

        private void InitializeWindowsProcesses()
        {
            // SafeProcesses.txt must exist and have a first line, or ReadAllLines or the index
            // throws and construction fails; later lines are ignored.
            var separatedProcesses = File.ReadAllLines(Config.SAFE_PROCESSES_PATH)[0];
            // Splitting on bare commas keeps any spaces around the entries.
            safeProcesses.AddRange(separatedProcesses.Split(","));
        }

        private void InitializeLogFile()
        {
            Console.WriteLine(Config.CSV_HEADER);
            // The header from Config already ends with a newline, so the first flushed line starts
            // on its own row.
            File.AppendAllText(filePathForLog, Config.CSV_HEADER);
        }

        public void Dispose()
        {
            // Stops the start watcher; Capture has already written the buffered log text.
            StopWatchers();
        }
    }
}
