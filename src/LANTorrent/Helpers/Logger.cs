/*
 * Logging wrappers that forward to App.Log only while the Debug setting is on; otherwise each call
 * does nothing. The setting is read on every call, so a change to it applies to the next message.
 */
using System;
using LANTorrent.Properties;

namespace LANTorrent.Helpers
{
    public static class Logger
    {
        public static class Log 
        {
            public static void Error(string msg, Exception ex)
            {
                if (Settings.Default.Debug)
                {
                    App.Log.Error(msg,ex);
                }
            }

            public static void Info(string msg)
            {
                if (Settings.Default.Debug)
                {
                    App.Log.Info(msg);
                }
            }

            public static void Fatal(string msg, Exception ex)
            {
                if (Settings.Default.Debug) {
                    App.Log.Fatal(msg, ex);
                }
            }
        }
    }
}
