// Stand-in for the framework's System.Management (WMI) where the library runs under Mono, whose
// own System.Management throws NotImplementedException on every call. It holds only the types and
// members that GalbeFen.Common calls, and answers from this machine: Win32_Processor and
// Win32_ComputerSystemProduct from what Linux exposes, Win32_MappedLogicalDisk from where Windows
// keeps the mapped network drives (HKCU\Network\<letter>, value RemotePath), and SystemRestore as a
// plain stand-in for the OS service.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace System.Management
{
    public enum ImpersonationLevel { Impersonate = 3 }

    public enum AuthenticationLevel { Default = 0 }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ObjectGetOptions { }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementPath
    {
        public ManagementPath(string path) { Text = path; }

        internal string Text { get; private set; }
    }

    public class ManagementScope
    {
        /// <summary>
        /// A scope made this way has no Path in this stub, so Connect throws a
        /// NullReferenceException, whereas WMI's parameterless scope connects to the local default
        /// namespace.
        /// </summary>
        public ManagementScope() { }

        public ManagementScope(string path) { Path = new ManagementPath(path); }

        public ManagementPath Path { get; set; }

        public ConnectionOptions Options { get; set; }

        /// <summary>
        /// Only this machine is served: a scope path \\server\namespace naming another server fails
        /// as an unreachable one does.
        /// </summary>
        public void Connect()
        {
            string server = Path.Text.TrimStart('\\').Split('\\')[0];
            if (server != "." && !server.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                && !server.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)) {
                throw new ManagementException("The RPC server is unavailable: " + server);
            }
        }
    }

    public class SelectQuery
    {
        /// <summary>
        /// Only the last word is kept, so a query with a where clause names the wrong class here
        /// and fails with "Invalid class", whereas WMI would filter the instances by it.
        /// </summary>
        public SelectQuery(string queryOrClassName) {
            // "select * from <class>": the class is the last word.
            ClassName = queryOrClassName.Trim().Split(' ').Last();
        }

        internal string ClassName { get; private set; }
    }

    public class PropertyData
    {
        internal PropertyData(object value) { Value = value; }

        public object Value { get; private set; }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject _owner;

        internal PropertyDataCollection(ManagementBaseObject owner) { _owner = owner; }

        public PropertyData this[string propertyName] {
            get { return new PropertyData(_owner.GetPropertyValue(propertyName)); }
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject(params KeyValuePair<string, object>[] values) {
            foreach (var v in values) {
                _values[v.Key] = v.Value;
            }
        }

        public PropertyDataCollection Properties {
            get { return new PropertyDataCollection(this); }
        }

        public object this[string propertyName] {
            get { return GetPropertyValue(propertyName); }
            set { GetPropertyValue(propertyName); _values[propertyName] = value; }
        }

        public object GetPropertyValue(string propertyName) {
            object value;
            if (!_values.TryGetValue(propertyName, out value)) {
                throw new ManagementException("Not found: " + propertyName);
            }
            return value;
        }

        /// <summary>Nothing of WMI is held here, so there is nothing to release.</summary>
        public void Dispose() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(params KeyValuePair<string, object>[] values) : base(values) { }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _items;

        internal ManagementObjectCollection(List<ManagementObject> items) { _items = items; }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }

        public void Dispose() { }
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope _scope;
        private readonly SelectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query) {
            _scope = scope;
            _query = query;
        }

        public ManagementObjectCollection Get() {
            _scope.Connect();
            return new ManagementObjectCollection(Instances.Of(_query.ClassName));
        }

        public void Dispose() { }
    }

    public class ManagementClass : ManagementObject
    {
        private readonly ManagementScope _scope;
        private readonly string _className;

        public ManagementClass(string path) : this(new ManagementScope("\\\\.\\root\\cimv2"), new ManagementPath(path), null) { }

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options) {
            _scope = scope;
            _className = path.Text;
        }

        public ManagementObjectCollection GetInstances() {
            _scope.Connect();
            return new ManagementObjectCollection(Instances.Of(_className));
        }

        public ManagementBaseObject GetMethodParameters(string methodName) {
            CheckMethod(methodName);
            return new ManagementBaseObject(Property("Description", null), Property("EventType", null), Property("RestorePointType", null));
        }

        /// <summary>
        /// The parameters and options are ignored and the answer is always ReturnValue 0 with
        /// nothing done, whereas WMI runs CreateRestorePoint and its return value reports whether a
        /// restore point was made.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options) {
            CheckMethod(methodName);
            _scope.Connect();
            return new ManagementBaseObject(Property("ReturnValue", 0));
        }

        private void CheckMethod(string methodName) {
            if (!_className.Equals("SystemRestore", StringComparison.OrdinalIgnoreCase) || methodName != "CreateRestorePoint") {
                throw new ManagementException("Method not found: " + _className + "." + methodName);
            }
        }

        internal static KeyValuePair<string, object> Property(string name, object value) {
            return new KeyValuePair<string, object>(name, value);
        }
    }

    internal static class Instances
    {
        internal static List<ManagementObject> Of(string className) {
            switch (className.ToLowerInvariant()) {
                case "win32_processor":
                    return new List<ManagementObject> { new ManagementObject(ManagementClass.Property("ProcessorId", ProcessorId())) };
                case "win32_computersystemproduct":
                    return new List<ManagementObject> { new ManagementObject(ManagementClass.Property("UUID", Uuid())) };
                case "win32_mappedlogicaldisk":
                    return MappedDisks();
            }
            throw new ManagementException("Invalid class: " + className);
        }

        /// <summary>
        /// The processor's own identification register, as Windows reports it: the CPUID signature
        /// on x86, MIDR on ARM; both are rebuilt from the first processor in /proc/cpuinfo.
        /// </summary>
        private static string ProcessorId() {
            var cpu = new Dictionary<string, string>();
            foreach (string line in File.ReadLines("/proc/cpuinfo").TakeWhile(l => l.Trim().Length > 0)) {
                int colon = line.IndexOf(':');
                if (colon > 0) {
                    cpu[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            long id;
            if (cpu.ContainsKey("CPU implementer")) {
                id = Number(cpu["CPU implementer"]) << 24 | Number(cpu["CPU variant"]) << 20 | 0xFL << 16
                    | Number(cpu["CPU part"]) << 4 | Number(cpu["CPU revision"]);
            } else {
                long family = Number(cpu["cpu family"]), model = Number(cpu["model"]);
                id = Number(cpu["stepping"]) | (model & 0xF) << 4 | Math.Min(family, 15) << 8
                    | (model >> 4) << 16 | Math.Max(family - 15, 0) << 20;
            }
            return id.ToString("X16");
        }

        private static long Number(string text) {
            return text.StartsWith("0x") ? Convert.ToInt64(text.Substring(2), 16) : long.Parse(text);
        }

        /// <summary>The board's UUID where the firmware gives it, else the machine id.</summary>
        private static string Uuid() {
            const string dmi = "/sys/class/dmi/id/product_uuid";
            string id = File.Exists(dmi) ? File.ReadAllText(dmi) : File.ReadAllText("/etc/machine-id");
            return new Guid(id.Trim()).ToString().ToUpperInvariant();
        }

        /// <summary>
        /// One disk a value HKCU\Network\&lt;letter&gt;\RemotePath; VolumeName is the share's name
        /// while it can be reached and empty when it cannot.
        /// </summary>
        private static List<ManagementObject> MappedDisks() {
            var disks = new List<ManagementObject>();
            using (RegistryKey network = Registry.CurrentUser.OpenSubKey("Network")) {
                if (network == null) {
                    return disks;
                }
                foreach (string letter in network.GetSubKeyNames()) {
                    string remotePath;
                    using (RegistryKey drive = network.OpenSubKey(letter)) {
                        remotePath = Convert.ToString(drive.GetValue("RemotePath"));
                    }
                    string volumeName = Directory.Exists(remotePath) ? remotePath.TrimEnd('\\', '/').Split('\\', '/').Last() : null;
                    disks.Add(new ManagementObject(
                        ManagementClass.Property("Name", letter.ToUpperInvariant() + ":"),
                        ManagementClass.Property("DeviceID", letter.ToUpperInvariant() + ":"),
                        ManagementClass.Property("ProviderName", remotePath),
                        ManagementClass.Property("SystemName", Environment.MachineName),
                        ManagementClass.Property("VolumeName", volumeName)));
                }
            }
            return disks;
        }
    }
}
