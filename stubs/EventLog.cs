/*
 * Stands in for the Windows event log, which these machines lack: an entry written to the
 * Application log goes to standard error instead.
 */
using System;

namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2
    }

    public static class EventLog
    {
        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID)
        {
            Console.Error.WriteLine($"EVENTLOG {type} {source} [{eventID}] {message}");
        }
    }
}
