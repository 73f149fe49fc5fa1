/*
 * Records process starts seen through WMI into a CSV file. The constructor loads the skip list,
 * builds both watchers and writes the header before Capture starts the watchers. Callbacks run on
 * the watchers' threads: start events become lines in a lock-guarded shared buffer, while stop
 * events only clear a family entry and print. A background task flushes the buffer every flush
 * period, and after 'q' Capture flushes once more and returns the file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Text;
using System.Threading.Tasks;

namespace InsiderAttackdetector
{
	public class DataGatherer : IDisposable
	{
		private StringBuilder log = new StringBuilder();

		/// <summary>
		/// Field initialisers run before the constructor, so this name, built from a GUID and the
		/// time, is fixed before the header is written to it.
		/// </summary>
		private readonly string LOG_FILE_SAVE_PATH = Path.Combine(Config.LOGS_DIR_PATH, 
			string.Format("log-{0}-{1}.csv", Guid.NewGuid(), DateTime.UtcNow.ToLocalTime().ToString("yyyyMMdd--HH-mm-ss")));

		// Watchers
		private ManagementEventWatcher processStartTrace;
		private readonly string processStartTraceQuery = "SELECT * FROM Win32_ProcessStartTrace";

		private ManagementEventWatcher processStopTrace;
		private readonly string processStopTraceQuery = "SELECT * FROM Win32_ProcessStopTrace";

		public DataProcessor DataProcessor { get; set; }

		// Lista Windows procesa u koje ne bismo trebali zadirati
		private List<string> safeProcesses = new List<string>();

		private List<string> unwantedProperties = new List<String> { "SessionID", "ThreadID", "ExitStatus" };
		
		public DataGatherer()
        {
			DataProcessor = new DataProcessor();
			InitializeWindowsProcesses();
			InitializeWatchers();
			InitializeLogFile();
		}

		public async Task<string> Capture()
        {
			var logFlushTask = Task.Run(() => InitiateFlush());
			StartWatchers();

			Console.WriteLine("Press 'q' to exit data capturing!");
			// ReadKey blocks until a key is pressed, and any key other than 'q' is followed by a
			// five-second pause.
			while (Console.ReadKey().KeyChar != 'q')
            {
				System.Threading.Thread.Sleep(5_000);
            }

			// Lines buffered since the flush task's last pass are written before returning.
			await FlushLog();
			return LOG_FILE_SAVE_PATH;
		}

		private void InitializeWindowsProcesses()
        {
            // Provjereno - sadrži procese koje ne treba kućkat
            string line = File.ReadAllLines(Config.SAFE_PROCESSES_PATH)[0];
			safeProcesses.AddRange(line.Split(","));
		}

		// Postavi watchere za promjene nad procesima
		private void InitializeWatchers()
		{
			processStartTrace = GetEventWatcher(processStartTraceQuery, ProcessStart_EventArrived);
			processStopTrace = GetEventWatcher(processStopTraceQuery, ProcessStop_EventArrived);
		}

		private void InitializeLogFile()
        {
			Console.WriteLine(Config.CSV_HEADER);
			File.AppendAllText(LOG_FILE_SAVE_PATH, Config.CSV_HEADER);
        }

		private void StartWatchers()
        {
			processStartTrace.Start();
			processStopTrace.Start();
        }

		private void StopWatchers()
        {
			processStartTrace.Stop();
			processStopTrace.Stop();
		}

		private ManagementEventWatcher GetEventWatcher(string query, EventArrivedEventHandler eventHandler)
        {
			WqlEventQuery wmiEventQuery = new WqlEventQuery(query);
			var eventWatcher = new ManagementEventWatcher(wmiEventQuery);
			eventWatcher.EventArrived += eventHandler;

			return eventWatcher;
        }

		private void ProcessStop_EventArrived(object sender, EventArrivedEventArgs e)
		{
			System.Threading.Thread.Sleep(10);

            // With isStop set, the processor removes the child's family entry and returns no
            // relationship, and nothing goes into the log.
            if (ProcessMessageAllAttributes(e, out string message, true))
			{
				Console.WriteLine("Process stopped: " + message);
			}
		}

		private void ProcessStart_EventArrived(object sender, EventArrivedEventArgs e)
        {
			if (ProcessMessageAllAttributes(e, out string message))
			{
				lock (log)
					log.Append("procStart," + message + Environment.NewLine);
				Console.WriteLine("Process started: " + message);
			}
		}

		private async Task FlushLog()
		{
			// Takes the buffered lines and clears the buffer for the next period in one step, so no
			// line appended meanwhile is lost, then appends them.
			string lines;
			lock (log)
			{
				lines = log.ToString();
				log.Clear();
			}
			await File.AppendAllTextAsync(LOG_FILE_SAVE_PATH, lines);
		}

		private async Task InitiateFlush()
		{
			while (true)
			{
				Console.WriteLine($"Saving log start: {DateTime.UtcNow}");
				await FlushLog();
				// The first flush runs at once, even when the buffer is empty; Sleep then blocks
				// this pool thread for the whole period.
				System.Threading.Thread.Sleep(Config.FLUSH_PERIOD);
				Console.WriteLine($"Saving log end: {DateTime.UtcNow}");
			}
		}

        // Metoda koja obradi i shrani sve atributi u jednom redu
        private bool ProcessMessageAllAttributes(EventArrivedEventArgs e, out string message, bool isStop = false)
		{
			var messageSB = new StringBuilder();
			message = "";

			int parentId = -1;
			int childId = -1;

			// Fields follow the order in which the event lists its properties, and both process
			// ids are held back for the relationship.
			foreach (var prop in e.NewEvent.Properties)
			{
				if (prop.Name == "ParentProcessID")
				{
					parentId = Int32.Parse(prop.Value.ToString());
				}
				else if (prop.Name == "ProcessID")
				{
					childId = Int32.Parse(prop.Value.ToString());
				}
				else if (prop.Name == "TIME_CREATED")
				{
					DateTime dateOfTheEvent = Helpers.GetDateFromTicks(Int64.Parse(prop.Value.ToString()));
					messageSB.Append($"{dateOfTheEvent},");
				}
				else
				{
					if (!unwantedProperties.Contains(prop?.Name))
					{
						// A value equal to a safe name drops the whole event before the processor
						// is called, so that process gets no family entry.
						if (safeProcesses.Contains(prop.Value?.ToString()))   
							return false;   // Windows sigurni procesi

						// Array-valued properties are left out.
						if (!prop.IsArray)
                        {
							messageSB.Append($"{prop.Value},");
                        }
					}
				}
			}

			// Logika generiranja roditeljske relacije
			string relationship = DataProcessor.ProcessFamilyRelationShip(childId, parentId, isStop);

			// The relationship is "familyId,childId" and is appended after the values; a stop
			// event yields an empty string.
			if (!String.IsNullOrWhiteSpace(relationship))
            {
				messageSB.Append(relationship);
			}

			// When no relationship was added, this removes the comma left after the last value.
			message = Helpers.TrimComma(messageSB.ToString());

			return true;
		}

		public void Dispose()
        {
			StopWatchers();
		}
	}
}
