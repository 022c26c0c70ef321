/*
 * Carries one prepared filter from the event log extractor to its consumer: channel type, query,
 * window end, adapter name and query type. Every property is excluded from JSON serialization.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Json.EventFilterV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.NetworkError
{
    public class NetworkErrorProviderDataQuery
    {
        [JsonIgnore] public EventFilterChannelEnum ChannelType { get; set; }

        [JsonIgnore] public ProviderDataQuery DataQuery { get; set; }

        /// <summary>
        /// Same value ReadFilterConfiguration stored as this channel's new mark.
        /// </summary>
        [JsonIgnore] public System.DateTime EventEndDateTime { get; set; }

        [JsonIgnore] public string AdapterName { get; set; }

        [JsonIgnore] public ProviderDataQueryType DataQueryType { get; set; }
    }
}
