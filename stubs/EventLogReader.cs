/*
 * Stands in for the Windows event log, which these machines lack. The event log is a folder of
 * XML files, each an <Events> element holding <Event> elements in the Windows event XML form,
 * without XML namespace: the folder that EVENTLOG_DIR names, else EventLogs beside the program.
 * The log names are the events' System/Channel values. A query yields, in file order, the events
 * of its channel that its XPath filter selects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public class EventLogSession
    {
        public static EventLogSession GlobalSession { get; } = new EventLogSession();

        public IEnumerable<string> GetLogNames()
        {
            return ReadEvents().Select(Channel).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        internal static IEnumerable<XElement> ReadEvents()
        {
            string folder = Environment.GetEnvironmentVariable("EVENTLOG_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(AppContext.BaseDirectory, "EventLogs");
            if (!Directory.Exists(folder))
                return Enumerable.Empty<XElement>();
            return Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal)
                .SelectMany(f => XDocument.Load(f).Root.Elements("Event")).ToList();
        }

        internal static string Channel(XElement e)
        {
            return (string)e.Element("System")?.Element("Channel") ?? string.Empty;
        }
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        internal string Path { get; }

        internal string Query { get; }
    }

    public class EventLogReader : IDisposable
    {
        // XPath 1.0 cannot compare date text, so "@SystemTime > 'text'" compares both as numbers:
        // first the dates, then the times of day, as one number of both would lose the fraction.
        private static readonly Regex SystemTimeComparison = new Regex(@"@SystemTime\s*(<=|>=|!=|<|>|=)\s*'([^']*)'");

        private const string EventDate = "number(translate(substring(@SystemTime,1,10),'-',''))";

        private const string EventTime = "number(translate(substring(@SystemTime,12),':Z',''))";

        private readonly IEnumerator<XElement> _events;

        public EventLogReader(EventLogQuery query)
        {
            string filter = string.IsNullOrWhiteSpace(query.Query) ? "*" : SystemTimeComparison.Replace(query.Query, CompareSystemTime);
            var compiled = XPathExpression.Compile(filter);
            _events = EventLogSession.ReadEvents()
                .Where(e => string.Equals(EventLogSession.Channel(e), query.Path, StringComparison.OrdinalIgnoreCase))
                .Where(e => new XDocument(new XElement(e)).CreateNavigator().Select(compiled).MoveNext())
                .ToList().GetEnumerator();
        }

        private static string CompareSystemTime(Match m)
        {
            string op = m.Groups[1].Value, text = m.Groups[2].Value;
            string date = text.Substring(0, 10).Replace("-", ""), time = text.Substring(11).Replace(":", "").TrimEnd('Z');
            string equal = $"{EventDate} = {date} and {EventTime} = {time}";
            if (op == "=")
                return $"({equal})";
            if (op == "!=")
                return $"not({equal})";
            return $"({EventDate} {op[0]} {date} or {EventDate} = {date} and {EventTime} {op} {time})";
        }

        /// <summary>
        /// The next event, or null at the end.
        /// </summary>
        public EventRecord ReadEvent()
        {
            return _events.MoveNext() ? new EventRecord(_events.Current) : null;
        }

        public void Dispose()
        {
        }
    }

    public class EventRecord : IDisposable
    {
        private readonly XElement _event;

        internal EventRecord(XElement e)
        {
            _event = e;
        }

        public string ToXml()
        {
            return _event.ToString(SaveOptions.DisableFormatting);
        }

        public void Dispose()
        {
        }
    }
}
