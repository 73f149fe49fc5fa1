using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace WMI
{
    public partial class CaptureInitializer
    {
        /// <summary>
        /// Lines that the watcher queues and the consumer appends to the log.
        /// </summary>
        private readonly ConcurrentQueue<string[]> eventsQueue = new ConcurrentQueue<string[]>();

        /// <summary>
        /// A new log per capture in Config.LOGS_DIR_PATH, starting with Config.CSV_HEADER.
        /// </summary>
        private readonly string logPath;

        /// <summary>
        /// Cancelled when the user ends the capture.
        /// </summary>
        private readonly CancellationTokenSource stopCapture = new CancellationTokenSource();

        public CaptureInitializer()
        {
            Directory.CreateDirectory(Config.LOGS_DIR_PATH);
            logPath = Path.Combine(Config.LOGS_DIR_PATH, $"log-{Guid.NewGuid()}-{DateTime.Now:yyyyMMdd--HH-mm-ss}.csv");
            File.WriteAllLines(logPath, new[] { Config.CSV_HEADER });
        }
    }
}
