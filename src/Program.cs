/*
 * The start: runs the network error provider once with the client's configuration and its state
 * file beside the program, and prints each record it collects as one JSON line on standard
 * output. Logs go to standard error.
 */
using System;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Providers.NetworkError;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient
{
    public static class Program
    {
        public static void Main()
        {
            var provider = new NetworkErrorProvider();
            var stateFile = new ProviderStateFile(Path.Combine(AppContext.BaseDirectory, provider.Name + ".state"));
            provider.CollectNewDataClasses(stateFile, new ConsoleDataClassCollector());
        }
    }

    public class ConsoleDataClassCollector : IDataClassCollector
    {
        public void Collect(Provider provider, DataClass dataClass, bool isNew)
        {
            Console.WriteLine(JsonConvert.SerializeObject(dataClass));
        }
    }
}
