/*
 * Reads facts about the local machine and its user: the Windows version from
 * Environment.OSVersion, standard folder paths, and identifiers from the registry, WMI, network
 * interfaces and DNS. Every member is static and reads its value afresh on each call, with no
 * cached state, so repeated reads query WMI, the registry or DNS again. The class-level registry
 * permission asserts read access to the Windows NT CurrentVersion key that ComputerSID reads. The
 * WMI-backed properties keep only the first instance their query yields, and ComputerIdentifier is
 * built solely from UUID.
 */
using System;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;

namespace GalbeFen.Common
{
    [System.Security.Permissions.RegistryPermissionAttribute(
        System.Security.Permissions.SecurityAction.Assert, Read="HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion")]
    public static class OSUtil
    {
        /// <summary>
        /// Values returned by GetOperatingSystem; Unknown is the default for any platform and
        /// version pair that the switch does not match.
        /// </summary>
        public enum OSVersion
        {
            Unknown,
            Windows31,
            Windows95,
            Windows98,
            Windows982ndEd,
            WindowsME,
            WindowsNT351,
            WindowsNT40,
            Windows2000,
            WindowsXP,
            Windows2003,
            WindowsVista,
            WindowsCE,
            Windows2008,
            Windows7, 
            XBox
        }

        /// <summary>
        /// Maps the platform, then the major and minor version numbers, to an OSVersion. For
        /// example, Win32NT with version 6.1 gives Windows7 and 5.1 gives WindowsXP, while a pair
        /// with no case, such as Win32NT 6.2 or major 10, leaves the initial Unknown.
        /// </summary>
        public static OSVersion GetOperatingSystem() {
            OSVersion os = OSVersion.Unknown;

            switch (Environment.OSVersion.Platform) {
                case System.PlatformID.Win32S:
                    os = OSVersion.Windows31;
                    break;
                // The 9x family is told apart by the minor version alone, 0, 10 or 90; any other
                // minor stays Unknown.
                case System.PlatformID.Win32Windows:
                    int minor = Environment.OSVersion.Version.Minor;
                    switch (minor) {
                        case 0:
                            os = OSVersion.Windows95;
                            break;
                        case 10:
                            int rev = Environment.OSVersion.Version.Revision;
                            if (rev.ToString() == "2222A")
                                os = OSVersion.Windows982ndEd;
                            else
                                os = OSVersion.Windows98;
                            break;
                        case 90:
                            os = OSVersion.WindowsME;
                            break;
                    }
                    break;
                case System.PlatformID.Win32NT:
                    
                    int major = Environment.OSVersion.Version.Major;
                    switch (major) {
                        case 3:
                            os = OSVersion.WindowsNT351;
                            break;
                        case 4:
                            os = OSVersion.WindowsNT40;
                            break;
                        // Major 5 splits by minor 0, 1 and 2; a minor above 2 stays Unknown.
                        case 5:
                            int minor1 = Environment.OSVersion.Version.Minor;
                            switch (minor1) { 
                                case 0:
                                    os = OSVersion.Windows2000;
                                    break;
                                case 1:
                                    os = OSVersion.WindowsXP;
                                    break;
                                case 2:
                                    os = OSVersion.Windows2003;
                                    break;
                            }
                            break;
                        case 6:
                            // 6.0 is Vista, 6.1 is Windows 7.
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case 0:
                                    os = OSVersion.WindowsVista;
                                    break;
                                case 1:
                                    os = OSVersion.Windows7;
                                    break;
                            }
                            break;
                    }
                    break;
                case System.PlatformID.WinCE:
                    os = OSVersion.WindowsCE;
                    break;
                case System.PlatformID.Xbox:
                    os = OSVersion.XBox;
                    break;
            }

            return os;
        }

        /// <summary>
        /// Path of the user's AppData folder; has no trailing back slash
        /// </summary>
        public static string AppDataPath {
            // Looked up in the process environment on each call; null when the AppData variable is
            // not defined.
            get {
                return Environment.GetEnvironmentVariable("AppData");
            }
        }

        /// <summary>
        /// Reports the operating system's bitness, not the process's, so it is true for a 32-bit
        /// process running on 64-bit Windows.
        /// </summary>
        public static bool Is64Bit {
            get {
                bool is64Bit = false;
                is64Bit = Environment.Is64BitOperatingSystem;
                return is64Bit;
            }
        }

        /// <summary>
        /// With check64Bit on a 64-bit OS this returns the ProgramFilesX86 folder; otherwise the
        /// ProgramFiles folder, which for a 32-bit process on 64-bit Windows is also the x86
        /// folder.
        /// </summary>
        public static string GetProgramFilesFolder(bool check64Bit) {
            string programFilePath = null;

            if (Is64Bit && check64Bit) {
                programFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            } else {
                programFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            // Fallback when the folder lookup returns empty: the x86 folder on drive C is
            // preferred if that directory exists, else the plain Program Files path is returned
            // without checking that it exists.
            if (string.IsNullOrEmpty(programFilePath)) {
                programFilePath = @"c:\Program Files (x86)";
                if(!Directory.Exists(programFilePath)) {
                    programFilePath = @"c:\Program Files";
                }
            }
            
            return programFilePath;
        }

        /// <summary>
        /// Environment variable lookup, as is AllUsersProfile below; each returns null when its
        /// variable is not defined.
        /// </summary>
        public static string ProgramData {
            get {
                string programDataPath = Environment.GetEnvironmentVariable("ProgramData");
                return programDataPath;
            }
        }

        public static string AllUsersProfile {
            get {
                string allUsersProfilePath = Environment.GetEnvironmentVariable("AllUsersProfile"); 
                return allUsersProfilePath;
            }
        }

        /// <summary>
        /// Returns the computer name
        /// </summary>
        public static string ComputerName {
            get {
                return Environment.MachineName;
            }
        }

        /// <summary>
        /// Returns the ProductId value from the HKLM Windows NT CurrentVersion key, or an empty
        /// string when that value is absent.
        /// </summary>
        public static string ComputerSID {
            get {
                string returnVal = string.Empty;
                string subKeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

                RegistryKey localKey = null;
                // On 64-bit Windows the 64-bit registry view is opened explicitly, so a 32-bit
                // process reads the real key rather than the redirected WOW6432Node copy.
                if (Environment.Is64BitOperatingSystem) {
                    localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                } else {
                    localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                }

                RegistryKey key = localKey.OpenSubKey(subKeyPath);

                var s = key.GetValue("ProductId");
                if (s != null) {
                    returnVal = s.ToString();
                }

                key.Close();
                localKey.Close();
                key = null;
                s = null;

                return returnVal;
            }
        }

        /// <summary>
        /// Returns the processorID of the first Win32_Processor instance only, so on a machine with
        /// several processors the others are ignored; an empty string if the query yields no
        /// instances.
        /// </summary>
        public static string CPUId {
            get {
                string returnVal = string.Empty;
                ManagementClass mc = new ManagementClass("win32_processor");
                ManagementObjectCollection moc = mc.GetInstances();
                // The loop always breaks after the first object; that object, the collection and
                // the class are disposed before returning.
                foreach (ManagementObject mo in moc) {
                    returnVal = mo.Properties["processorID"].Value.ToString();
                    mo.Dispose();
                    break;
                }
                moc.Dispose();
                mc.Dispose();
                return returnVal;
            }
        }
        /// <summary>
        /// Returns the Universal unique identifier, which corresponds to the BIOS of the computer
        /// </summary>
        public static string UUID {
            // Same first-instance pattern as CPUId, reading the UUID property of
            // Win32_ComputerSystemProduct; an empty string when no instance is returned.
            get {
                string uuid = string.Empty;
                ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc) {
                    uuid = mo.Properties["UUID"].Value.ToString();
                    mo.Dispose();
                    break;
                }
                moc.Dispose();
                mc.Dispose();
                return uuid;
            }
        }

        /// <summary>
        /// Takes interfaces in the order GetAllNetworkInterfaces lists them, whether or not the
        /// chosen one is up, and returns its address as hex digits with no separators, for example
        /// 001122AABBCC; an empty string when only loopback interfaces exist.
        /// </summary>
        public static string NetworkMACAddress {
            get {
                string macAddress = string.Empty;
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                for (int i = 0; i < nics.Length; i++) {
                    // The first interface that is not the loopback one.
                    if (nics[i].NetworkInterfaceType != NetworkInterfaceType.Loopback) {
                        NetworkInterface ni = nics[i];
                        macAddress = ni.GetPhysicalAddress().ToString();
                        break;
                    }
                }
                return macAddress;
            }
        }

        /// <summary>
        /// Formatting a single placeholder yields the UUID text unchanged, so this identifier
        /// always equals UUID.
        /// </summary>
        public static string ComputerIdentifier {
            get {
                string compId = null;

                compId = string.Format("{0}", OSUtil.UUID);

                return compId;
            }
        }

        /// <summary>
        /// Environment.UserDomainName gives the current user's domain, which for a local account is
        /// the machine name.
        /// </summary>
        public static string Domain {
            get {
                string domain = null;
                domain = Environment.UserDomainName;
                return domain;
            }
        }

        /// <summary>
        /// Resolves the machine's own name through DNS and returns the first IPv4 address in the
        /// list; null when there is none or when the lookup throws, since every exception is
        /// swallowed here.
        /// </summary>
        public static string IPAddress {
            get {
                string returnVal = null;
                try {
                    System.Net.IPHostEntry host;
                    string computerName = Environment.MachineName;
                    host = Dns.GetHostEntry(computerName);

                    foreach (System.Net.IPAddress ip in host.AddressList) {
                        // InterNetwork means IPv4, so IPv6 entries are skipped even when listed
                        // first.
                        if (ip.AddressFamily == AddressFamily.InterNetwork) {
                            returnVal = ip.ToString();
                            break;
                        }
                    }
                } catch { }
                return returnVal;
            }
        }
    }
}
