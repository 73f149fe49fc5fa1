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
        /// Captures until the user types q and Enter; then the watcher stops, what is queued is
        /// written and the log path is returned.
        /// </summary>
        public string Capture()
        {
            var consumerTask = ConsumerAsync();
            var producerTask = ProducerAsync();

            Console.WriteLine("Type 'q' and Enter to stop capturing!");
            while (Console.ReadLine() != "q")
            {
            }
            stopCapture.Cancel();
            Task.WaitAll(producerTask, consumerTask);

            return logPath;
        }

        private async Task ProducerAsync()
        {

            using ManagementEventWatcher watcher = new ManagementEventWatcher();
            watcher.EventArrived += (s, e) =>
            {
                // Each event becomes one CSV line of process ID, process name and local capture
                // time in round-trip format.
                eventsQueue.Enqueue(new string[] { $"{e.NewEvent[Config.CASE_ID]},{e.NewEvent[Config.ACTIVITY]},{DateTime.Now:o}" });
            };
            watcher.Query = new WqlEventQuery("Win32_ProcessStartTrace");
            watcher.Start();
            await Task.Delay(Timeout.Infinite, stopCapture.Token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            watcher.Stop();
        }

        private async Task ConsumerAsync()
        {
            bool stopping;
            do
            {
                // Drains everything queued so far, then sleeps FLUSH_PERIOD, so lines reach the
                // file in batches; once capture stops, one last pass drains the rest.
                stopping = stopCapture.IsCancellationRequested;
                while (!eventsQueue.IsEmpty)
                {
                    eventsQueue.TryDequeue(out string[] entryLine);

                    File.AppendAllLines(logPath, entryLine);
                }

                await Task.Delay(Config.FLUSH_PERIOD, stopCapture.Token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            } while (!stopping);
        }

        public void Dispose()
        {
            eventsQueue.Clear();
        }
    }
}
