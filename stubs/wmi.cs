// Stand-in for Windows' WMI (System.Management.dll), which Mono only answers with
// NotImplementedException. Mono loads it from beside the program in place of its own. It holds
// only what DeviceManager uses: a Win32_PnPEntity query lists the serial board stand-in's port,
// named by SELVOFEN_SERIAL_PORT (such as COM1, a link in the working folder to the board's pty),
// while that port exists, as a USB serial bridge with VID_10C4&PID_EA60.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Management
{
    public class ManagementObjectSearcher : Component
    {
        readonly string query;

        // Follows the link, where Mono's File.Exists does not.
        [DllImport("libc")]
        static extern int access(string path, int mode);

        public ManagementObjectSearcher(string query) { this.query = query; }

        public ManagementObjectCollection Get()
        {
            List<ManagementBaseObject> found = new List<ManagementBaseObject>();
            string port = Environment.GetEnvironmentVariable("SELVOFEN_SERIAL_PORT");
            if (query.EndsWith("from Win32_PnPEntity") && !string.IsNullOrEmpty(port) && access(port, 0) == 0)
            {
                ManagementObject entity = new ManagementObject();
                entity.Properties.values["Name"] = "USB serial bridge (" + port + ")";
                entity.Properties.values["DeviceID"] = @"USB\VID_10C4&PID_EA60\" + port;
                found.Add(entity);
            }
            return new ManagementObjectCollection(found);
        }
    }

    public class ManagementObjectCollection : IDisposable
    {
        readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects) { this.objects = objects; }

        public ManagementObjectEnumerator GetEnumerator() { return new ManagementObjectEnumerator(objects.GetEnumerator()); }

        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            List<ManagementBaseObject>.Enumerator inner;

            internal ManagementObjectEnumerator(List<ManagementBaseObject>.Enumerator inner) { this.inner = inner; }

            public ManagementBaseObject Current { get { return inner.Current; } }
            object IEnumerator.Current { get { return inner.Current; } }
            public bool MoveNext() { return inner.MoveNext(); }
            public void Reset() { throw new NotSupportedException(); }
            public void Dispose() { inner.Dispose(); }
        }
    }

    public class ManagementBaseObject : Component
    {
        readonly PropertyDataCollection properties = new PropertyDataCollection();

        public PropertyDataCollection Properties { get { return properties; } }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class PropertyDataCollection
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public PropertyData this[string name] { get { return new PropertyData(values[name]); } }
    }

    public class PropertyData
    {
        readonly object value;

        internal PropertyData(object value) { this.value = value; }

        public object Value { get { return value; } }
    }
}
