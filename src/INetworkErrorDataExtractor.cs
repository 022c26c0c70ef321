/*
 * Defines the contract an extractor meets for the network error provider: it supplies the
 * per-channel queries, persists the last event times after reading and exposes those times by
 * channel.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Json.EventFilterV2;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.NetworkError
{
    /// <summary>
    /// ExtractNetworkErrorData calls GetNetworkErrorProviderDataQuery first and
    /// SaveLastRecoredEventDateTime last, once per run.
    /// </summary>
    public interface INetworkErrorDataExtractor
    {
        /// <summary>
        /// Getter method to get 'NetworkErrorProviderDataQuery'.
        /// Based on channel last recorded query will be constructed
        /// </summary>
        List<NetworkErrorProviderDataQuery> GetNetworkErrorProviderDataQuery();


        /// <summary>
        /// Perist method to save the last cached date time
        /// </summary>
        bool SaveLastRecoredEventDateTime();

        /// <summary>
        /// Getter method to get last recorded event date time for each channel
        /// </summary>
        ConcurrentDictionary<EventFilterChannelEnum, System.DateTime> GetEventLastRecoredDT();
    }
}
