/*
 * The base of every data provider: its name, record type and default error code, the run that
 * hands new records to the collector, and a count of what was collected. Warnings and errors for
 * the Windows event log go into the Application log under the provider's name.
 */
using System;
using System.Diagnostics;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    public abstract class Provider : IEventLog
    {
        protected Provider()
        {
        }

        public abstract string Name { get; }

        public abstract Type DataClassType { get; }

        public abstract WindowsEventCodes DefaultErrorCode { get; }

        public int DataClassCollected { get; set; }

        public abstract void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector);

        public void LogWindowsEventWarning(string message, WindowsEventCodes code)
        {
            EventLog.WriteEntry(Name, message, EventLogEntryType.Warning, (int)code);
        }

        public void LogWindowsEventError(string message, WindowsEventCodes code)
        {
            EventLog.WriteEntry(Name, message, EventLogEntryType.Error, (int)code);
        }
    }
}
