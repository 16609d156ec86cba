using Microsoft.Win32;

namespace GalbeFen.Common
{
    /// <summary>
    /// Manages per-user values under the HKCU Run key, which launch the program at logon.
    /// </summary>
    public static class StartupUtil
    {
        private const string KEY_STARTUP = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        private static RegistryKey RunRegistryKey {
            get {
                // Opened writable, and each access opens a new handle that is never closed.
                return Registry.CurrentUser.OpenSubKey(KEY_STARTUP, true);
            }
        }

        public static bool IsSetToRunOnStartup(string applicationName) {
            bool returnVal = false;
            // Throws if the Run key does not exist, because the getter then returns null.
            object appIsSetToRun = RunRegistryKey.GetValue(applicationName);
            returnVal = appIsSetToRun != null;
            return returnVal;
        }

        /// <summary>
        /// Sets the application to run when Windows starts. 
        /// The applicationName parameter is used in the registry folder.
        /// The executablePath parameter is the path to the .exe.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="executablePath"></param>
        public static void SetApplicationToRunOnStartup(string applicationName, string executablePath) {
            // Values containing spaces must be quoted by the caller so Windows can start them.
            RunRegistryKey.SetValue(applicationName, executablePath);
        }

        /// <summary>
        /// Removes the application from the registry.
        /// </summary>
        /// <param name="applicationName"></param>
        public static void ClearApplicationRunOnStartup(string applicationName) {
            // Throws ArgumentException if the value does not exist.
            RunRegistryKey.DeleteValue(applicationName);
        }
    }
}
