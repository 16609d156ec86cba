using System;
using System.Configuration;

namespace GalbeFen.Common
{
    /// <summary>
    /// Wraps the appSettings section of the running executable's own config file; writes go to that
    /// file, reads go through ConfigurationManager's cache.
    /// </summary>
    public static class AppConfigWriter
    {
        private const string AppSettings = "appSettings";

        /// <summary>
        /// Refreshes the contents of the appSettings section in the config manager, so the values
        /// are immediately updated.
        /// </summary>
        public static void Refresh() {
            // Without this refresh, AppSettings reads keep returning the cached values loaded
            // before the last save.
            ConfigurationManager.RefreshSection(AppSettings);
        }

        /// <summary>
        /// Sets the value for the specified key in the AppSettings section.
        /// </summary>
        /// <param name="key">App.config section key to update.</param>
        /// <param name="value">Value to set for the setting.</param>
        public static void SetValue(string key, int value) {
            SetValue(key, value.ToString());
        }

        /// <summary>
        /// Sets the value for the specified key in the AppSettings section.
        /// </summary>
        /// <param name="key">App.config section key to update.</param>
        /// <param name="value">Value to set for the setting.</param>
        public static void SetValue(string key, string value) {
            // ConfigurationUserLevel.None opens the config file beside the executable, not a
            // per-user file, so writing may need rights to that folder.
            Configuration appConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // remove the entry before adding it back in
            appConfig.AppSettings.Settings.Remove(key);
            // Add on an existing key would merge the values with a comma, so the earlier
            // Remove is what makes this a replace; Remove on a missing key does nothing.
            appConfig.AppSettings.Settings.Add(key, value);

            // Modified saves only the changed settings instead of rewriting every section.
            appConfig.Save(ConfigurationSaveMode.Modified);
            appConfig = null;

            // A failure to open or save throws to the caller, so the value is never taken as
            // written when it was not.
            Refresh();
        }

        /// <summary>
        /// Returns a string value setting from the value stored in the appConfig.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetStringSetting(string key) {
            // Returns null when the key is absent.
            string returnVal = ConfigurationManager.AppSettings.Get(key);
            return returnVal;
        }

        /// <summary>
        /// Returns an int setting from the value stored in the appConfig. If the value cannot be parsed 
        /// an int, then -1 will be returned.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int GetIntSetting(string key) {
            string appSetting = ConfigurationManager.AppSettings.Get(key);
            // A missing or empty value, or one that fails to parse, returns -1.
            int returnVal = -1;

            if (!string.IsNullOrEmpty(appSetting) && !int.TryParse(appSetting, out returnVal)) {
                returnVal = -1;
            }

            return returnVal;
        }

        /// <summary>
        /// Returns the value of setting stored as a TRUE or FALSE value in the appConfig. If the value
        /// is not true or false, then false is set as the return value.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool GetBoolSetting(string key) {
            bool returnVal = false;
            string tempAppSetting = ConfigurationManager.AppSettings.Get(key);
            // Only a case-insensitive "true" gives true; a missing key, "1" or "yes" all give
            // false.
            returnVal = (tempAppSetting != null && tempAppSetting.ToLower() == "true");
            return returnVal;
        }
    }
}
