/*
 * One event filter of the configuration: the event log to read, its kind of network, the XPath
 * filter, the adapter name its records carry and how many days back a first run reads.
 * EventEndDateTime is the end of the window the filter was last given.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Json.EventFilterV2
{
    public class EventFilterOptionV2
    {
        public string ChannelName { get; set; }

        public EventFilterChannelEnum ChannelType { get; set; }

        public string Filter { get; set; }

        public string AdapterName { get; set; }

        public int LookbackDays { get; set; }

        public DateTime EventEndDateTime { get; set; }
    }
}
