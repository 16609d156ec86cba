using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Text;

namespace GalbeFen.Common
{
    /// <summary>
    /// Asserts event-log write permission under Code Access Security, so partially trusted callers
    /// can still log.
    /// </summary>
    [EventLogPermissionAttribute(SecurityAction.Assert, Unrestricted = true, PermissionAccess = EventLogPermissionAccess.Write)]
    public class ErrorLogger
    {
        /// <summary>
        /// Helper method for logging an exception that just occurred to the event log.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <param name="type"></param>
        public static void LogError(string source, string message, Exception ex, EventLogEntryType type) {
            ErrorLogger logger = new ErrorLogger(source);
            logger.LogError(message, ex, type);
        }

        /// <summary>
        /// Public constructor method.
        /// </summary>
        /// <param name="source"></param>
        public ErrorLogger(string source) {
            this.Source = source;
        }

        /// <summary>
        /// Method that writes the event log entry. Make sure the source is added to the logs first, other the code has to run with Administrator privileges.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <param name="type"></param>
        public void LogError(string message, Exception ex, EventLogEntryType type) {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(message);
            // Throws NullReferenceException when ex is null, before anything is written.
            sb.AppendLine("Exception: " + ex.Message);
            sb.AppendLine("Stack Trace:");
            sb.AppendLine(ex.StackTrace);

            try {
                // Writing under a source that is not registered yet tries to create it, which
                // needs administrator rights; that failure and any other are swallowed, so the
                // entry is silently lost.
                EventLog.WriteEntry(this.Source, sb.ToString(), type);
            } catch { }
        }

        /// <summary>
        /// Property that can be used to retrieve the source.
        /// </summary>
        public string Source { get; private set; }
    }
}
