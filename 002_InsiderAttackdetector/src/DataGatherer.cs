/*
 * Reads the Windows Application and Security event logs on two background threads. Each record
 * that has a process id goes into the shared DataProcessor, which must be set before Capture is
 * called. A single volatile flag stops both read loops, and each gather task polls its thread
 * every 100 ms until that thread ends. Capture then returns and clears every row collected.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace InsiderAttackdetector
{
    public class DataGatherer: IDisposable
    {
        /// <summary>
        /// Volatile so each reader thread sees a stop written from another thread instead of a
        /// cached true.
        /// </summary>
        private volatile bool _isCapturing = true;

        public DataProcessor DataProcessor { get; set; }


        public async Task<string> Capture()
        {
            try
            {
                var captureTasks = new List<Task>
                {
                    GatherSecurityLogData(),
                    GatherApplicationLogData()
                };

                // Blocks until both gather tasks end: each ends when its reader has finished.
                Task.WhenAll(captureTasks).Wait();
                _isCapturing = false;

                // Both reader threads have ended by this point, so the buffer holds every captured
                // row; clearing it leaves the processor empty.
                return DataProcessor.GetCSVAndClear();
            }
            catch (Exception e)
            {
                Console.WriteLine("Something went wrong while capturing logs: " + e.Message);
                // Callers receive null instead of rows when capture fails.
                return null;
            }
        }

        private async Task GatherApplicationLogData()
        {
            var eventLogQuery = new EventLogQuery("Application", PathType.LogName);
            // The reader is disposed only when this task ends, which happens after the thread
            // using it has stopped.
            using var eventLogReader = new EventLogReader(eventLogQuery);

            var reader = ObserveEvents(eventLogReader);

            // Keeps this task pending while the reader thread runs, or until capture stops.
            while (_isCapturing && reader.IsAlive)
                await Task.Delay(100);
        }

        private async Task GatherSecurityLogData()
        {
            var xmlQueryString =
            "<QueryList>"
            + "<Query Id=\"0\" Path=\"Security\">"
            + "<Select Path=\"Security\">**[System[(EventID!=5156)]]</Select>"
            + "</Query>"
            + "</QueryList>";

            var eventLogQuery = new EventLogQuery("Security", PathType.LogName, xmlQueryString);
            using var eventLogReader = new EventLogReader(eventLogQuery);

            var reader = ObserveEvents(eventLogReader);

            while (_isCapturing && reader.IsAlive)
                await Task.Delay(100);
        }

        private Thread ObserveEvents(EventLogReader logReader)
        {
            // A dedicated thread runs the blocking ReadEvent loop so the async task can keep
            // polling its state.
            var thread = new Thread(() =>
            {
                ReadEvents(logReader.ReadEvent);
            });

            thread.Start();
            return thread;
        }

        private void ReadEvents(Func<EventRecord> nextEvent)
        {
            try
            {
                while (_isCapturing)
                {
                    var record = nextEvent();
                    try
                    {
                        // ReadEvent returns null once the log has no more events, which ends this
                        // thread.
                        if (record == null)
                            break;

                        if (record.ProcessId is int)
                            DataProcessor.AddNewRecord(record);
                    }
                    catch (Exception)
                    {
                        // A record that throws while being added is skipped, and reading goes on
                        // with the next one.
                        continue;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from ReadEvent itself ends this thread after the message is
                // printed.
                Console.WriteLine("Something went wrong while capturing logs: " + e.Message + " Inner: " + e.InnerException);
            }
        }

        public void Dispose()
        {
            _isCapturing = false;
        }
    }
}
