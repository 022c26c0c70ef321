/*
 * Runs one configured event-log filter and steps through the events it selects. Values are read
 * from the current event's XML by element name, whatever the XML namespace: "DateTime" and
 * "ProviderName" are attributes of System/TimeCreated and System/Provider, any other name is the
 * System child of that name or else the EventData Data item with that Name.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Json.EventFilterV2;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    public class ProviderDataQuery
    {
        private readonly EventLogReader _reader;
        private XElement _current;

        public ProviderDataQuery(EventFilterOptionV2 option, ProviderDataQueryType type)
        {
            _reader = new EventLogReader(new EventLogQuery(option.ChannelName, PathType.LogName, option.Filter));
        }

        /// <summary>
        /// Steps to the next event; false, with the reader closed, once there is none.
        /// </summary>
        public bool MoveNext()
        {
            using (var record = _reader.ReadEvent())
            {
                if (record == null)
                {
                    _current = null;
                    _reader.Dispose();
                    return false;
                }
                _current = XElement.Parse(record.ToXml());
                return true;
            }
        }

        public string ReadString(string name)
        {
            var system = Child(_current, "System");
            switch (name)
            {
                case "DateTime":
                    return Child(system, "TimeCreated")?.Attribute("SystemTime")?.Value;
                case "ProviderName":
                    return Child(system, "Provider")?.Attribute("Name")?.Value;
            }
            return Child(system, name)?.Value
                ?? Child(_current, "EventData")?.Elements().FirstOrDefault(e =>
                    e.Name.LocalName == "Data" && (string)e.Attribute("Name") == name)?.Value;
        }

        public uint ReadUint(string name)
        {
            uint.TryParse(ReadString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out uint value);
            return value;
        }

        /// <summary>
        /// The event's time text converted to local time.
        /// </summary>
        public DateTime ReadDateTime(string name)
        {
            DateTime.TryParse(ReadString(name), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value);
            return value;
        }

        private static XElement Child(XElement parent, string localName)
        {
            return parent?.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }
    }
}
