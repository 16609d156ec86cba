/*
 * Formats a TimeSpan as text, largest unit first, either in full words with a plural s or with
 * single-letter suffixes.
 */
using System;

namespace GalbeFen.Common
{
    public class TimeUtil
    {
        /// <summary>
        /// Converts a TimeSpan to a string which a condensed human-readable format.
        /// </summary>
        public static string ToString(TimeSpan ts, bool abbreviated) {
            string str = "";
            string dayStr = " day";
            string hourStr = " hour";
            string minStr = " min";
            string secStr = " sec";

            if (abbreviated) {
                dayStr = "d";
                hourStr = "h";
                minStr = "m";
                secStr = "s";
            }

            // Days print only when positive, but once a larger unit is printed each smaller unit
            // follows even at zero, because the tests use totals. For example 1 day and 5 seconds
            // gives 1 day 0 hour 0 min 5 secs, or 1d 0h 0m 5s abbreviated.
            if (ts.Days > 0) {
                str = string.Format("{0}{1}", ts.Days, dayStr);
                // The plural s is added only for counts above 1 in full-word mode, so 1 day and 0
                // hour stay singular.
                if (ts.Days > 1 && !abbreviated)
                    str += "s";
            }
            if (ts.TotalHours >= 1) {
                if (!string.IsNullOrWhiteSpace(str)) {
                    str += " ";
                }
                str += string.Format("{0}{1}", ts.Hours, hourStr);
                if (ts.Hours > 1 && !abbreviated)
                    str += "s";
            }
            if (ts.TotalMinutes >= 1) {
                if (!string.IsNullOrWhiteSpace(str)) {
                    str += " ";
                }
                str += string.Format("{0}{1}", ts.Minutes, minStr);
                if (ts.Minutes > 1 && !abbreviated)
                    str += "s";
            }
            // A span under a second is left to the milliseconds branch below.
            if (ts.TotalSeconds >= 1) {
                if (!string.IsNullOrWhiteSpace(str)) {
                    str += " ";
                }
                str += string.Format("{0}{1}", ts.Seconds, secStr);
                if (ts.Seconds > 1 && !abbreviated)
                    str += "s";
            }
            // Reached for spans under a second.
            if (ts.Seconds == 0 && string.IsNullOrEmpty(str)) {
                // For example, 250 milliseconds gives 250ms and a zero span gives 0s.
                if (ts.Milliseconds > 0) {
                    str = string.Format("{0}{1}", ts.Milliseconds, "ms");
                } else {
                    str = "0s";
                }
            }

            return str;
        }
    }
}
