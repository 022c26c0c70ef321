/*
 * Turns the NetworkError filter list from configuration into per-channel event log queries, and
 * keeps per channel type the time up to which events were last queried.
 * GetNetworkErrorProviderDataQuery calls ReadFilterConfiguration, which fills each filter's time
 * window from the dictionary in _cachingPairs and advances it to the window's end.
 * GetEventLastRecoredDT loads that dictionary from the state file. The caller then checks each
 * filter's channel and wraps it in a NetworkErrorProviderDataQuery. SaveLastRecoredEventDateTime
 * writes the advanced times back for the next run.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Json.EventFilterV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.NetworkError
{
    public class NetworkErrorDataViaEventLogs : INetworkErrorDataExtractor
    {
        /// <summary>
        /// Shared by all instances; its value is read only in ReadFilterConfiguration.
        /// </summary>
        private static readonly LazyFunc<TaConfigurationFile> _taInstance =
            new LazyFunc<TaConfigurationFile>(() => TaConfigurationFile.Instance);

        private readonly ILog _log;
        private readonly IEventLog _eventLog;
        private readonly ProviderStateFile _stateFile;
        /// <summary>
        /// Per-channel-type end of the last queried window. ReadFilterConfiguration reads and
        /// advances it, SaveLastRecoredEventDateTime persists it, and GetEventLastRecoredDT builds
        /// it.
        /// </summary>
        private readonly LazyFunc<ConcurrentDictionary<EventFilterChannelEnum, DateTime>> _cachingPairs;

        public NetworkErrorDataViaEventLogs(ILog log, IEventLog eventLog, ProviderStateFile providerStateFile)
        {
            _log = log;
            _eventLog = eventLog;
            _stateFile = providerStateFile;
            _cachingPairs =
                new LazyFunc<ConcurrentDictionary<EventFilterChannelEnum, DateTime>>(() => GetEventLastRecoredDT());
        }

        /// <summary>
        /// Builds one query per usable filter. A filter is skipped when it is null, names no
        /// channel, names a channel absent from this machine's event logs, or has a channel type
        /// other than Wifi, Wired or Vpn. Each filter has its own try block, so an exception on one
        /// is logged and the rest still run. The result is an empty list, not null, when the
        /// configuration cannot be read.
        /// </summary>
        public List<NetworkErrorProviderDataQuery> GetNetworkErrorProviderDataQuery()
        {
            List<NetworkErrorProviderDataQuery> dataQueries = new List<NetworkErrorProviderDataQuery>();
            // ReadFilterConfiguration returns null when reading or deserializing fails, so the
            // empty list keeps the loop running. The call also advances the per-channel marks as a
            // side effect.
            List<EventFilterOptionV2> eventOptions = ReadFilterConfiguration() ?? new List<EventFilterOptionV2>();
            _log?.Info($"EventFilterOption Item count :: {eventOptions.Count}");
            foreach (var eventFilterOption in eventOptions)
            {
                try
                {
                    NetworkErrorProviderDataQuery dataQuery = null;
                    // Null entries pass through ReadFilterConfiguration, which only skips them and
                    // leaves them in the list, so they are caught again here.
                    if (eventFilterOption == null)
                    {
                        _log?.Warn("No valid event filter option found");
                        _eventLog?.LogWindowsEventWarning("No valid event filter option found",
                            WindowsEventCodes.INVALID_DATA_PROVIDER_INFO);
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(eventFilterOption.ChannelName) ||
                        !CheckIfChannelExists(eventFilterOption.ChannelName))
                    {
                        _log?.Warn($"Channel '{eventFilterOption.ChannelName}' does not exist, ignoring.");
                        _eventLog?.LogWindowsEventWarning(
                            $"Channel '{eventFilterOption.ChannelName}' does not exist, ignoring.",
                            WindowsEventCodes.INVALID_DATA_PROVIDER_INFO);
                        continue;
                    }
                    // The three branches differ only in the ProviderDataQueryType, which is also
                    // passed to ProviderDataQuery. The filter's end time and adapter name travel
                    // along with the query.
                    if (eventFilterOption.ChannelType == EventFilterChannelEnum.Wifi)
                    {
                        dataQuery = new NetworkErrorProviderDataQuery
                        {
                            ChannelType = eventFilterOption.ChannelType,
                            EventEndDateTime = eventFilterOption.EventEndDateTime,
                            AdapterName = eventFilterOption.AdapterName,
                            DataQuery = new ProviderDataQuery(eventFilterOption, ProviderDataQueryType.NetworkAssociationVistaOnward),
                            DataQueryType = ProviderDataQueryType.NetworkAssociationVistaOnward
                        };
                    }
                    else if (eventFilterOption.ChannelType == EventFilterChannelEnum.Wired)
                    {
                        dataQuery = new NetworkErrorProviderDataQuery
                        {
                            ChannelType = eventFilterOption.ChannelType,
                            EventEndDateTime = eventFilterOption.EventEndDateTime,
                            AdapterName = eventFilterOption.AdapterName,
                            DataQuery = new ProviderDataQuery(eventFilterOption, ProviderDataQueryType.NetworkConnectivityStateVistaOnward),
                            DataQueryType = ProviderDataQueryType.NetworkConnectivityStateVistaOnward
                        };
                    }
                    else if (eventFilterOption.ChannelType == EventFilterChannelEnum.Vpn)
                    {
                        dataQuery = new NetworkErrorProviderDataQuery
                        {
                            ChannelType = eventFilterOption.ChannelType,
                            EventEndDateTime = eventFilterOption.EventEndDateTime,
                            AdapterName = eventFilterOption.AdapterName,
                            DataQuery = new ProviderDataQuery(eventFilterOption, ProviderDataQueryType.NetworkConnectionStatusVistaOnward),
                            DataQueryType = ProviderDataQueryType.NetworkConnectionStatusVistaOnward
                        };
                    }

                    _log?.Info($"ChannelType found :: {eventFilterOption.ChannelType}.");
                    // Any other channel type leaves dataQuery null, and the filter is dropped with
                    // only a log warning, not a Windows event entry.
                    if (dataQuery == null)
                    {
                        _log?.Warn("No Valid Channel type found.");
                        continue;
                    }
                    dataQueries.Add(dataQuery);
                }
                catch (Exception ex)
                {
                    _log?.Error($"Exception in GetNetworkErrorProviderDataQuery. Exception :: {ex.Message}");
                    _eventLog?.LogWindowsEventError($"Error in GetNetworkErrorProviderDataQuery. Exception :: {ex.Message}",
                            WindowsEventCodes.GENERAL_EXECUTION_ERROR);
                }
            }

            return dataQueries;
        }

        /// <summary>
        /// Writes every cached channel mark to the state file, one "Key#Value" line each, such as
        /// "Wifi#" followed by the time text. Returns false when there is nothing to save or an
        /// exception occurs, and true otherwise.
        /// </summary>
        public bool SaveLastRecoredEventDateTime()
        {
            try
            {
                var pairs = _cachingPairs.Value ??
                            new ConcurrentDictionary<EventFilterChannelEnum, DateTime>();
                if (pairs.Count <= 0)
                {
                    _log?.Warn("No channel last cached DateTime record found to save.");
                    return false;
                }

                var sb = new StringBuilder();
                foreach (var pair in pairs)
                {
                    // The DateTime is written in round-trip "o" form, which GetEventLastRecoredDT
                    // reads back to the tick whatever the culture.
                    sb.AppendLine($"{pair.Key}#{pair.Value:o}");
                    _log?.Debug($"last record save for [{pair.Key}#{pair.Value}]");
                }

                var valueToSave = sb.ToString();

                if (string.IsNullOrWhiteSpace(valueToSave))
                {
                    _log?.Warn("No cached data found to save.");
                    return false;
                }

                _stateFile?.WriteToFile(valueToSave);

                return true;
            }
            catch (Exception ex)
            {
                _log?.Error($"Error in Saving last cached DataTime record, Exception::{ex}");
                _eventLog?.LogWindowsEventError($"Error in Saving last cached DataTime record, Exception::{ex}",
                    WindowsEventCodes.STATE_FILE_WRITE_ERROR);
            }

            return false;
        }

        /// <summary>
        /// Parses the state file into per-channel marks. Lines are split on CR or LF with empty
        /// entries dropped, then each line is split on '#'. The first part must parse as
        /// EventFilterChannelEnum and the second as a DateTime, or the line is skipped with a
        /// warning. A repeated key keeps the last line's value. If reading the file fails, the
        /// dictionary stays empty, and ReadFilterConfiguration then falls back to each filter's
        /// LookbackDays.
        /// </summary>
        public ConcurrentDictionary<EventFilterChannelEnum, DateTime> GetEventLastRecoredDT()
        {
            ConcurrentDictionary<EventFilterChannelEnum, DateTime> result =
                new ConcurrentDictionary<EventFilterChannelEnum, DateTime>();
            try
            {
                string storeCachedData = (_stateFile.ReadFile() ?? string.Empty).Trim();
                _log?.Debug("Store Cached data -> [" + storeCachedData + "]");
                var storeCachedDatapairs =
                    storeCachedData.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                _log?.Debug("Store Cached data per event count -> [" + storeCachedData + "]");

                foreach (string pair in storeCachedDatapairs)
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(pair))
                        {
                            _log?.Info("Empty data found, skip.");
                            continue;
                        }

                        _log?.Debug("Parsing data -> [" + pair + "]");
                        // For a line "Wired#x" the key is Wired and the value is x; x fails
                        // DateTime.TryParse, so the line is skipped. A line without '#' has an
                        // empty value and is skipped the same way.
                        var pairKeyValues =
                            pair.Split("#".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                        var keystr = pairKeyValues.ElementAtOrDefault(0) ?? string.Empty;
                        if (string.IsNullOrWhiteSpace(keystr))
                        {
                            _log?.Info("Empty key found, skip.");
                            continue;
                        }

                        string valuestr = (pairKeyValues.ElementAtOrDefault(1) ?? string.Empty).Trim();
                        _log?.Info($"Key to parse -> {keystr}");
                        _log?.Info($"Value to parse -> {valuestr}");
                        if (Enum.TryParse(keystr, out EventFilterChannelEnum key) &&
                            DateTime.TryParse(valuestr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime value))
                        {
                            result[key] = value;
                            _log?.Info($"Successfully convert into cached datetime key-value.\nKey :: {key}\nValue :: {value}");
                        }
                        else
                        {
                            _log?.Warn("Unable to convert into cached datetime key-value");
                        }
                    }
                    catch (Exception ex)
                    {
                        _log?.Info($"Error while parsing Cached event DateTime. Exception :: {ex}");
                        _log?.Warn("Error while parsing Cached event DateTime. Exception :: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Error in Getting EventLastRecoredDT.\nException :: " + ex.Message);
                _eventLog?.LogWindowsEventError("Error in Getting EventLastRecoredDT.\nException :: " + ex.Message,
                    WindowsEventCodes.STATE_FILE_READ_ERROR);
            }
            return result;
        }

        /// <summary>
        /// Compares against every log name in the local global session, ignoring case. An exception
        /// from the session reaches the per-filter catch in GetNetworkErrorProviderDataQuery, and
        /// that filter is skipped.
        /// </summary>
        private bool CheckIfChannelExists(string channelName)
        {
            return EventLogSession.GlobalSession.GetLogNames().Any(s =>
                string.Equals(s, channelName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Deserializes the configured filters and, for each non-null one, rewrites its Filter with
        /// a time window and records the window end on the filter and in the shared marks.
        /// </summary>
        private List<EventFilterOptionV2> ReadFilterConfiguration()
        {
            List<EventFilterOptionV2> filters = null;
            try
            {
                var token = _taInstance.Value.ReadObject("providers.NetworkError.filters");
                string providerString = token.ToString() ?? string.Empty;

                _log?.Debug($"Token read from config file for NetworkError::Filters -> {providerString}");
                if (!string.IsNullOrEmpty(providerString))
                {
                    filters = JsonConvert.DeserializeObject<List<EventFilterOptionV2>>(providerString);
                }

                _log?.Info($"Able to Deserialize NetworkError::Filters -> '{(filters?.Count ?? 0) > 0}'");

                // Filters sharing a ChannelType all start at the mark stored before this run and
                // end at the same time, which becomes their new mark.
                var lastMarks = new Dictionary<EventFilterChannelEnum, DateTime>(_cachingPairs.Value);
                var endDateTime = DateTime.Now;
                foreach (var option in filters ?? Enumerable.Empty<EventFilterOptionV2>())
                {
                    if (option == null)
                    {
                        _log?.Warn("No valid filter option found from config.json");
                        _eventLog?.LogWindowsEventWarning("No valid filter option found from config.json",
                            WindowsEventCodes.INVALID_CONFIGURATION_DATA);
                        continue;
                    }
                    // A channel type with no stored mark starts LookbackDays back; for example,
                    // LookbackDays 3 gives a window from now minus three days up to now. With a
                    // stored mark, the window starts where the previous one ended.
                    if (!lastMarks.TryGetValue(option.ChannelType, out DateTime eventLastRecoredDT))
                    {
                        _log?.Info(
                            $"No old cached data found for [{option.ChannelType}], using '{option.LookbackDays}' from config.json");
                        eventLastRecoredDT = DateTime.Now.AddDays(-1 * option.LookbackDays);
                    }

                    _log?.Info($"[{option.ChannelType}] Using system datetime filter.\nStart DT :: {eventLastRecoredDT}.\nEnd DT :: {endDateTime}");
                    // Both bounds are converted to UTC and written in round-trip "o" format, the
                    // form the event log's SystemTime comparison uses. The leading space keeps the
                    // clause apart from the text before the placeholder.
                    string dateTimeFilter = " " +
                                            $"TimeCreated[@SystemTime > '{eventLastRecoredDT.ToUniversalTime():o}' and @SystemTime < '{endDateTime.ToUniversalTime():o}']";
                    string filter = (option.Filter ?? string.Empty).Trim();
                    // Only the placeholder token receives the window. A filter without it is used
                    // as written and is not limited by time.
                    if (filter.Contains("replaceme-datetime-filter"))
                    {
                        filter = filter.Replace("replaceme-datetime-filter", dateTimeFilter);
                    }

                    option.Filter = filter;
                    option.EventEndDateTime = endDateTime;
                    // The mark advances in memory as soon as the query is built and is persisted
                    // only by SaveLastRecoredEventDateTime.
                    _cachingPairs.Value[option.ChannelType] = endDateTime;
                    _log?.Info($"[{option.ChannelType}] -> Channel found :: [{option.ChannelName}] & filter query :: [{option.Filter}]");
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Error while reading Filter configuration for NetworkError Provider.\nException : " + ex.Message);
                _eventLog?.LogWindowsEventError("Error while reading Filter configuration for NetworkError Provider.\nException : " + ex.Message,
                    WindowsEventCodes.CONFIGURATION_READ_ERROR);
            }
            // Null when the configuration value cannot be read or deserialized; the caller
            // substitutes an empty list.
            return filters;
        }
    }
}
