// Stand-in for System.Management (WMI), which Mono leaves unimplemented. A watcher delivers a power management
// event on demand: write its EventType number (7 = resume) into the file "power-event" in the program folder; the
// event also carries its TIME_CREATED timestamp.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace System.Management
{
    public class WqlEventQuery
    {
        public string EventClassName { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path) { }
    }

    public class PropertyData
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        internal readonly List<PropertyData> Items = new List<PropertyData>();
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class ManagementBaseObject
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; internal set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        public static readonly string MarkerFile = Path.Combine(Path.GetDirectoryName(typeof(ManagementEventWatcher).Assembly.Location), "power-event");
        public event EventArrivedEventHandler EventArrived;
        Timer timer;

        /// <summary>
        /// The scope and the query are ignored in this stub, so every watcher reads the same marker
        /// file, whereas the library watcher receives only the events that its query selects.
        /// </summary>
        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query) { }

        public void Start()
        {
            timer = new Timer(_ => Poll(), null, 500, 500);
        }

        public void Stop()
        {
            timer?.Dispose();
        }

        public void Dispose() => Stop();

        void Poll()
        {
            ushort type;
            if (!File.Exists(MarkerFile) || !ushort.TryParse(File.ReadAllText(MarkerFile).Trim(), out type))
                return;
            File.Delete(MarkerFile);
            var ev = new ManagementBaseObject();
            ev.Properties.Items.Add(new PropertyData { Name = "EventType", Value = type });
            ev.Properties.Items.Add(new PropertyData { Name = "TIME_CREATED", Value = (ulong)DateTime.UtcNow.ToFileTimeUtc() });
            EventArrived?.Invoke(this, new EventArrivedEventArgs { NewEvent = ev });
        }
    }
}
