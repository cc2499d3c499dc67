/*
 * Writes a message to the Windows event log and, by default, also shows it in a modal message box.
 * It first makes sure its own event source exists, and falls back to the Application source if
 * that check or creation throws. A non-null src becomes the first line of both texts. Errors are
 * logged as Error entries, and everything else as Warning.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace zennoTro.EventLog
{
    public static class EventLogWriter
    {
        /// <summary>
        /// Set to false to suppress the message box, for example when no user is present to close
        /// it; the log entry is written either way.
        /// </summary>
        public static bool ShowMessageInteractive { get; set; } = true;
        public static void WriteMessage(string msg, string src = null, bool bIsError = false)
        {
            // Null or empty messages are dropped before anything is logged or shown.
            if (string.IsNullOrEmpty(msg)) return;
            if (src != null) msg = src + "\r\n" + msg;

            string source = "telvovia";
            string logName = "telvovia";

            // Create the source, if it does not already exist.
            try { if (!System.Diagnostics.EventLog.SourceExists(source)) System.Diagnostics.EventLog.CreateEventSource(source, logName); }
            catch (Exception)
            {
                source = "Application";
                logName = source;
            }

            // Every entry uses the same event id, so entries differ only by type and text.
            int eventID = 100;
            EventLogEntryType type = (bIsError) ? EventLogEntryType.Error : EventLogEntryType.Warning;
            System.Diagnostics.EventLog.WriteEntry(source, msg, type, eventID);

            if (ShowMessageInteractive) MessageBox.Show(msg, source, MessageBoxButtons.OK, (bIsError) ? MessageBoxIcon.Error : MessageBoxIcon.Exclamation);
        }

    }
}
