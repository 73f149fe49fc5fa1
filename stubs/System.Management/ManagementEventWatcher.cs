// Stand-in for System.Management's WMI event watching, which works on Windows only: the members that
// parts 003, 004 and 005 call. From Start() until Stop() a background thread polls this machine's
// /proc and raises Win32_ProcessStartTrace for each process that appears and Win32_ProcessStopTrace
// for each that disappears; processes already running at Start() are not reported as started, and
// other event classes raise nothing.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Stubs;

namespace System.Management
{
    public class WqlEventQuery
    {
        /// <summary>
        /// Takes a bare event class name or "SELECT * FROM class".
        /// </summary>
        public WqlEventQuery(string queryOrEventClassName)
        {
            var words = queryOrEventClassName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var from = Array.FindIndex(words, w => w.Equals("FROM", StringComparison.OrdinalIgnoreCase));
            EventClassName = from >= 0 ? words[from + 1] : queryOrEventClassName.Trim();
        }

        public string EventClassName { get; }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
        public bool IsArray => Value is Array;
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> properties;

        internal PropertyDataCollection(List<PropertyData> properties) => this.properties = properties;

        public PropertyData this[string propertyName] => properties.First(p => p.Name == propertyName);

        public IEnumerator<PropertyData> GetEnumerator() => properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(PropertyDataCollection properties) => Properties = properties;

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName] => Properties[propertyName].Value;
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent) => NewEvent = newEvent;

        public ManagementBaseObject NewEvent { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        private Thread thread;
        private volatile bool watching;

        public ManagementEventWatcher()
        {
        }

        public ManagementEventWatcher(WqlEventQuery query) => Query = query;

        public WqlEventQuery Query { get; set; }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            var poller = new ProcPoller();
            watching = true;
            thread = new Thread(() =>
            {
                while (watching)
                {
                    Thread.Sleep(200);
                    var (started, stopped) = poller.Next();
                    if (Query.EventClassName == "Win32_ProcessStartTrace")
                        started.ForEach(p => Raise(p, false));
                    else if (Query.EventClassName == "Win32_ProcessStopTrace")
                        stopped.ForEach(p => Raise(p, true));
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            watching = false;
            thread?.Join();
        }

        public void Dispose() => Stop();

        /// <summary>
        /// Raises one event with WMI's properties in WMI's order; a process's exit status can't be
        /// read once it is gone, so a stop reports 0.
        /// </summary>
        private void Raise(ProcInfo process, bool stop)
        {
            var properties = new List<PropertyData>();
            if (stop)
                properties.Add(new PropertyData("ExitStatus", 0u));
            properties.Add(new PropertyData("ParentProcessID", (uint)process.ParentPid));
            properties.Add(new PropertyData("ProcessID", (uint)process.Pid));
            properties.Add(new PropertyData("ProcessName", process.Name));
            properties.Add(new PropertyData("SessionID", (uint)process.Session));
            properties.Add(new PropertyData("Sid", BitConverter.GetBytes(process.Uid)));
            properties.Add(new PropertyData("TIME_CREATED", (ulong)DateTime.UtcNow.ToFileTimeUtc()));
            EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(new PropertyDataCollection(properties))));
        }
    }
}
