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
                // Opened writable; each access opens a new handle, which the caller disposes.
                return Registry.CurrentUser.OpenSubKey(KEY_STARTUP, true);
            }
        }

        public static bool IsSetToRunOnStartup(string applicationName) {
            bool returnVal = false;
            // Throws if the Run key does not exist, because the getter then returns null.
            using (RegistryKey runKey = RunRegistryKey) {
                object appIsSetToRun = runKey.GetValue(applicationName);
                returnVal = appIsSetToRun != null;
            }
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
            using (RegistryKey runKey = RunRegistryKey) {
                runKey.SetValue(applicationName, executablePath);
            }
        }

        /// <summary>
        /// Removes the application from the registry.
        /// </summary>
        /// <param name="applicationName"></param>
        public static void ClearApplicationRunOnStartup(string applicationName) {
            // Throws ArgumentException if the value does not exist.
            using (RegistryKey runKey = RunRegistryKey) {
                runKey.DeleteValue(applicationName);
            }
        }
    }
}
