/*
 * Lists the mapped network drives of a named machine through WMI, connecting to its root\CIMV2
 * namespace and wrapping each Win32_MappedLogicalDisk row in a MappedLogicaDisk. GetLogicalDisks
 * builds the scope with GetManagementScope, runs the query and copies the needed properties, so
 * the returned objects hold plain strings rather than WMI objects.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace GalbeFen.Common
{
    public class WMIUtils
    {
        public static List<MappedLogicaDisk> GetLogicalDisks(string machineName)
        {
            List<MappedLogicaDisk> hardDrives = new List<MappedLogicaDisk>();
            ManagementScope manScope = GetManagementScope(machineName);
            string query = "select * from Win32_MappedLogicalDisk";

            SelectQuery q = new SelectQuery(query);
            ManagementObjectSearcher mos = new ManagementObjectSearcher(manScope, q);

            ManagementObjectCollection moc = mos.Get();
            foreach (ManagementObject m in moc) {
                hardDrives.Add(new MappedLogicaDisk(m));
            }
            moc.Dispose();
            mos.Dispose();
            return hardDrives;
        }

        public class MappedLogicaDisk
        {
            /// <summary>
            /// Name, DeviceID, ProviderName and SystemName are read with ToString and need a value;
            /// VolumeName goes through Convert.ToString, which turns a missing value into an empty
            /// string.
            /// </summary>
            public MappedLogicaDisk(ManagementObject mo) {
                this.Name = mo.GetPropertyValue("Name").ToString();
                this.DeviceId = mo.GetPropertyValue("DeviceID").ToString();
                this.ProviderName = mo.GetPropertyValue("ProviderName").ToString();
                this.SystemName = mo.GetPropertyValue("SystemName").ToString();
                this.VolumeName = Convert.ToString(mo.GetPropertyValue("VolumeName"));
            }

            public string Name { get; private set; }

            public string DeviceId { get; private set; }

            public string ProviderName { get; private set; }

            public string SystemName { get; private set; }

            public string VolumeName { get; private set; }

            /// <summary>
            /// A drive counts as reachable only when WMI reported a non-empty volume name for it.
            /// </summary>
            public bool IsAccessible {
                get {
                    return !string.IsNullOrEmpty(VolumeName);
                }
            }
        }

        /// <summary>
        /// Gets the management scope for a client computer. The query class must reside on that machine.
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public static ManagementScope GetManagementScope(string machineName) {

            ConnectionOptions connectionOptions = new ConnectionOptions();
            // Impersonate makes WMI act with the caller's own identity on the target machine, and
            // EnablePrivileges turns on the caller's privileges for these calls.
            connectionOptions.Impersonation = ImpersonationLevel.Impersonate;
            connectionOptions.Authentication = AuthenticationLevel.Default;
            connectionOptions.EnablePrivileges = true;


            ManagementScope manScope = new ManagementScope();
            manScope.Path = new ManagementPath("\\\\" + machineName + "\\root\\CIMV2");
            manScope.Options = connectionOptions;

            // A connection failure is only written to the console, and the scope is still returned
            // to the caller either way.
            try {
                manScope.Connect();
            } catch (ManagementException err) {
                Console.WriteLine("An Error Occurred: " + err.Message);
            }

            return manScope;
        }
    }
}
