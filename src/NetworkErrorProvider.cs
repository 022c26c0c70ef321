/*
 * Reads network error events from the queries an extractor supplies and passes each resulting
 * record to a data collector. CollectNewDataClasses builds the extractor from the logger, this
 * provider and the provider state file, then hands it to ExtractNetworkErrorData. That method
 * walks every query, fills record fields according to the query type and drops rows whose text
 * form repeats within the same query. After all queries it asks the extractor to save the last
 * event times. Failures for a single record, a single query or the whole run are logged and not
 * thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Network;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.NetworkError
{
    public class NetworkErrorProvider : Provider, INetworkNameSha256Hash
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(NetworkErrorProvider));


        public NetworkErrorProvider() : base()
        {

        }

        public override string Name => "NetworkError";

        public override Type DataClassType => typeof(NetworkErrorDataClass);

        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.ERROR_GETTING_ALL_NETWORK_ERROR_LOG_DATA;

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassColector)
        {
            try
            {
                LOG.Debug("Start collecting data for NetworkError Provider");

                // A null result becomes an empty array, so the loop below simply runs zero times.
                var data = this.ExtractNetworkErrorData(new NetworkErrorDataViaEventLogs(LOG, this, providerStateFile)) ?? new NetworkErrorDataClass[0];

                foreach (var d in data)
                {
                    // Each Collect call has its own try, so one failing record is logged and
                    // skipped while the remaining records are still collected.
                    try
                    {
                        dataClassColector.Collect(this, d, true);
                        // The counter only grows after Collect returns without throwing.
                        this.DataClassCollected++;
                    }
                    catch (Exception ex)
                    {
                        LOG.Debug($"Error while updating collected network error data in 'IDataClassCollector'. Exception :: {ex}");
                    }
                }

                LOG.Info($"Total NetworkError data collected count :: [{this.DataClassCollected}]");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the stack trace.
                LOG.Warn("Error while collecting NetworkError data-class. Exception :: " + ex.Message);
            }
        }


        /// <summary>
        /// Returns a non-null list on every path shown. Records gathered before an exception are
        /// kept and returned. The finally block saves the last event times even on the early return
        /// and after a caught exception.
        /// </summary>
        public IEnumerable<NetworkErrorDataClass> ExtractNetworkErrorData(INetworkErrorDataExtractor instance)
        {
            var tempNetErrEvents = new List<NetworkErrorDataClass>();
            try
            {
                var dataQueryList = instance?.GetNetworkErrorProviderDataQuery() ?? new List<NetworkErrorProviderDataQuery>();
                LOG.Info($"NetworkErrorProviderDataQuery count :: {dataQueryList.Count}");

                // With no queries the method returns an empty list, but the finally block still
                // calls SaveLastRecoredEventDateTime.
                if (dataQueryList.Count <= 0)
                {
                    LOG.Warn("No data provider query found");
                    return tempNetErrEvents;
                }

                foreach (var dataQuery in dataQueryList)
                {
                    // Declared outside the try so the finally block can report the count; it stays
                    // null when a query is skipped, which logs 0.
                    HashSet<string> rawEventsHashset = null;

                    try
                    {
                        var q = dataQuery?.DataQuery;
                        if (q == null)
                        {
                            LOG.Warn("No valid data provider query");
                            this.LogWindowsEventWarning("No valid data provider query", WindowsEventCodes.ERROR_GETTING_ALL_PROVIDERDATAQUERY);
                            // The continue still runs this query's finally block before moving to
                            // the next query.
                            continue;
                        }

                        // A new set for each query means duplicates are detected only within one
                        // query, not across channels, and the comparison ignores case.
                        rawEventsHashset = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                        // Each MoveNext advances to the next row of the query; every iteration
                        // builds at most one record.
                        while (q.MoveNext())
                        {
                            var networkErrorDataClass = new NetworkErrorDataClass()
                            {
                                DateTime = q.ReadDateTime("DateTime"),
                                WinEventID = q.ReadUint("EventID"),
                                ChannelName = q.ReadString("Channel")
                            };

                            if (dataQuery.DataQueryType == ProviderDataQueryType.NetworkAssociationVistaOnward)
                            {
                                // Association rows carry the adapter name, description, hashed
                                // network name, BSS type, RSSI, connection mode and reason.
                                networkErrorDataClass.AdapterName = dataQuery.AdapterName;
                                networkErrorDataClass.Description = q.GetDescription();
                                // A missing network name is hashed as an empty string; only the
                                // hash is stored on the record, never the raw name.
                                var networkName = q.GetNetworkName() ?? string.Empty;
                                networkErrorDataClass.NetworkNameHash = this.GetSsidSha256Hash(networkName, LOG, this);
                                networkErrorDataClass.BSSType = q.GetBSSType();
                                networkErrorDataClass.RSSI = q.GetRSSIValue();
                                networkErrorDataClass.ConnectionMode = q.GetConnectionMode();
                                networkErrorDataClass.Reason = q.GetReason();
                            }
                            else if (dataQuery.DataQueryType == ProviderDataQueryType.NetworkConnectionStatusVistaOnward)
                            {
                                networkErrorDataClass.Description = q.ReadString("Description");
                            }
                            else if (dataQuery.DataQueryType == ProviderDataQueryType.NetworkConnectivityStateVistaOnward)
                            {
                                networkErrorDataClass.AdapterName = dataQuery.AdapterName;
                                networkErrorDataClass.Description = q.ReadString("Description");
                            }
                            else
                            {
                                // An unrecognised query type logs a warning for every row and
                                // skips that row, then continues with the next row of the same
                                // query.
                                LOG.Warn("Provider data query is not valid");
                                this.LogWindowsEventWarning("Provider data query is not valid", WindowsEventCodes.ERROR_GETTING_INVALID_PROVIDERDATAQUERY);
                                continue;
                            }

                            // The record's ToString output is the duplicate key, so whichever
                            // fields it includes decide what counts as a repeat. For example, if
                            // two rows give the same string, the first is kept and the second is
                            // skipped.
                            var rawEvents = networkErrorDataClass.ToString();
                            LOG.Debug($"Data collected :: {networkErrorDataClass}");

                            if (string.IsNullOrWhiteSpace(rawEvents))
                            {
                                LOG.Info($"No vaild network error data found '{dataQuery?.DataQueryType}'");
                            }
                            else if (rawEventsHashset.Contains(rawEvents))
                            {
                                LOG.Warn("Skip event as found as duplicate event.");
                            }
                            else
                            {
                                rawEventsHashset.Add(rawEvents);
                                tempNetErrEvents.Add(networkErrorDataClass);
                            }
                        }

                        // Reports the end time carried by this query once its rows are exhausted.
                        LOG.Info($"[{dataQuery?.ChannelType}] -> last cached date time [{dataQuery.EventEndDateTime}].");
                    }
                    catch (Exception ex)
                    {
                        // A failure partway through a query keeps the records already added from
                        // it and moves on to the next query.
                        LOG.Debug($"Error while fetching data for '{dataQuery?.ChannelType}'. Exception :: {ex}");
                    }
                    finally
                    {
                        // The set holds only unique rows, so this count equals the records added
                        // for this query.
                        LOG.Info($"[{dataQuery?.ChannelType}] -> Total collected dataclass count '[{rawEventsHashset?.Count ?? 0}]'");
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Error("Error while Extracting NetworkError Data.\nException : " + ex.Message);
                this.LogWindowsEventError("Error while Extracting NetworkError Data.\nException : " + ex.Message, WindowsEventCodes.ERROR_GETTING_NETWORK_ERROR_LOG_DATA);
            }
            finally
            {
                // The save result is only logged; it does not affect the returned list.
                if (instance.SaveLastRecoredEventDateTime())
                    LOG.Info("Data saved successfully");
                else
                    LOG.Info("Unable to data saved successfully");
            }

            return tempNetErrEvents;
        }
    }
}
