using System;
using System.Collections.Concurrent;
using System.IO;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace WMI
{
    public partial class CaptureInitializer : IDisposable
    {
        /// <summary>
        /// Blocks the calling thread until both loops end; since neither loop ever completes,
        /// logPath is never returned here.
        /// </summary>
        public string Capture()
        {
            var consumerTask = CosumerAsync();
            var producerTask = ProducerAsync();

            Task.WaitAll(producerTask, consumerTask);

            return logPath;
        }

        private async Task ProducerAsync()
        {

            ManagementEventWatcher watcher = new ManagementEventWatcher();
            watcher.EventArrived += (s, e) =>
            {
                // Each event becomes one CSV line of process ID, process name and local capture
                // time in round-trip format.
                eventsQueue.Enqueue(new string[] { $"{e.NewEvent[Config.CASE_ID]},{e.NewEvent[Config.ACTIVITY]},{DateTime.Now:o}" });
            };
            watcher.Query = new WqlEventQuery("Win32_ProcessStartTrace");
            watcher.Start();
            await Task.Delay(Timeout.Infinite);
        }

        private async Task CosumerAsync()
        {
            do
            {
                // Drains everything queued so far, then sleeps FLUSH_PERIOD, so lines reach the
                // file in batches.
                while (!eventsQueue.IsEmpty)
                {
                    eventsQueue.TryDequeue(out string[] entryLine);

                    File.AppendAllLines(logPath, entryLine);
                }

                await Task.Delay(Config.FLUSH_PERIOD);
            } while (true);
        }

        public void Dispose()
        {
            eventsQueue.Clear();
        }
    }
}
