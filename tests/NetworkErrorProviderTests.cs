using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Providers.NetworkError;
using Newtonsoft.Json.Linq;
using Xunit;

// The tests point the event-log stand-in at their own folder through EVENTLOG_DIR.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class NetworkErrorProviderTests : IDisposable
    {
        private const string WifiChannel = "Microsoft-Windows-WLAN-AutoConfig/Operational";
        private const string WifiDiagnosticChannel = "Microsoft-Windows-WLAN-AutoConfig/Diagnostic";
        private const string WiredChannel = "Microsoft-Windows-Wired-AutoConfig/Operational";
        private const string VpnChannel = "Application";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own new folder with no
        /// events and no state file.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("networkerror").FullName;
        private readonly List<string> _events = new List<string>();
        private readonly ProviderStateFile _stateFile;

        public NetworkErrorProviderTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "events"));
            Environment.SetEnvironmentVariable("EVENTLOG_DIR", Path.Combine(_dir, "events"));
            // The file does not exist until a run writes it, so on a first run ReadFile returns an
            // empty string.
            _stateFile = new ProviderStateFile(Path.Combine(_dir, "NetworkError.state"));
        }

        public void Dispose()
        {
            // Clearing the variable makes later readers fall back to EventLogs beside the program.
            Environment.SetEnvironmentVariable("EVENTLOG_DIR", null);
            Directory.Delete(_dir, true);
        }

        private class ListCollector : IDataClassCollector
        {
            public List<NetworkErrorDataClass> Records { get; } = new List<NetworkErrorDataClass>();

            /// <summary>
            /// The cast throws if the provider hands over any other record type.
            /// </summary>
            public void Collect(Provider provider, DataClass dataClass, bool isNew) => Records.Add((NetworkErrorDataClass)dataClass);
        }

        private void AddEvent(string channel, string provider, int id, int level, DateTime time, params (string Name, string Value)[] data)
        {
            _events.Add($"<Event><System><Provider Name='{provider}'/><EventID>{id}</EventID><Level>{level}</Level>" +
                $"<TimeCreated SystemTime='{time.ToUniversalTime():o}'/><Channel>{channel}</Channel></System><EventData>" +
                string.Concat(data.Select(d => $"<Data Name='{d.Name}'>{SecurityElement.Escape(d.Value)}</Data>")) +
                "</EventData></Event>");
            File.WriteAllText(Path.Combine(_dir, "events", "events.xml"), "<Events>" + string.Concat(_events) + "</Events>");
        }

        /// <summary>
        /// Level 2 is Error in Windows event levels.
        /// </summary>
        private void AddWifiEvent(DateTime time, int level = 2, string ssid = "OfficeNet") =>
            AddEvent(WifiChannel, "Microsoft-Windows-WLAN-AutoConfig", 8002, level, time,
                ("InterfaceDescription", "Intel Wi-Fi 6"), ("SSID", ssid), ("BSSType", "Infrastructure"),
                ("RSSI", "-71"), ("ConnectionMode", "Automatic"), ("FailureReason", "Network not available"));

        private void AddWiredEvent(DateTime time) =>
            AddEvent(WiredChannel, "Microsoft-Windows-Wired-AutoConfig", 15514, 2, time, ("Description", "802.1X failed"));

        private void AddVpnEvent(DateTime time) =>
            AddEvent(VpnChannel, "RasClient", 20227, 2, time, ("Description", "VPN error 809"));

        /// <summary>
        /// A new provider on each call means DataClassCollected counts only that run.
        /// </summary>
        private (NetworkErrorProvider Provider, List<NetworkErrorDataClass> Records) Run()
        {
            var provider = new NetworkErrorProvider();
            var collector = new ListCollector();
            provider.CollectNewDataClasses(_stateFile, collector);
            return (provider, collector.Records);
        }

        [Fact]
        public void CollectsOneRecordPerFailureEventOnEachChannel()
        {
            AddWifiEvent(DateTime.Now.AddHours(-3));
            AddWiredEvent(DateTime.Now.AddHours(-2));
            AddVpnEvent(DateTime.Now.AddHours(-1));

            var (provider, records) = Run();

            Assert.Equal(3, records.Count);
            Assert.Equal(3, provider.DataClassCollected);
            var wifi = records.Single(r => r.ChannelName == WifiChannel);
            Assert.Equal(8002u, wifi.WinEventID);
            // No event item holds "Wi-Fi", so the adapter name comes from the filter. The
            // Description comes from the InterfaceDescription item.
            Assert.Equal("Wi-Fi", wifi.AdapterName);
            Assert.Equal("Intel Wi-Fi 6", wifi.Description);
            Assert.Equal("a93536c0cf3c6a367946f5f64ba113635b1d800dc9c2bacf90c97378060dc983", wifi.NetworkNameHash);
            // Only the hash of the SSID is kept, not the name itself.
            Assert.Null(wifi.NetworkName);
            Assert.Equal("Infrastructure", wifi.BSSType);
            // The RSSI text "-71" becomes the number -71.
            Assert.Equal(-71, wifi.RSSI);
            Assert.Equal("Automatic", wifi.ConnectionMode);
            Assert.Equal("Network not available", wifi.Reason);
            var wired = records.Single(r => r.ChannelName == WiredChannel);
            Assert.Equal(("Ethernet", "802.1X failed"), (wired.AdapterName, wired.Description));
            var vpn = records.Single(r => r.ChannelName == VpnChannel);
            // The VPN filter gives no adapter name.
            Assert.Equal((null, "VPN error 809"), (vpn.AdapterName, vpn.Description));
        }

        [Fact]
        public void SecondRunCollectsOnlyEventsNewerThanTheFirst()
        {
            AddWifiEvent(DateTime.Now.AddHours(-1));
            Assert.Single(Run().Records);
            // Each state line is "<channel kind>#<time>". The first run writes one line per kind,
            // even for kinds that had no events.
            var marks = _stateFile.ReadFile().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('#')[0]);
            Assert.Equal(new[] { "Vpn", "Wifi", "Wired" }, marks.OrderBy(m => m));

            AddWifiEvent(DateTime.Now, ssid: "CafeGuest");
            // The second Wi-Fi filter of the tests' config.json reads from the same mark.
            AddEvent(WifiDiagnosticChannel, "Microsoft-Windows-WLAN-AutoConfig", 8002, 2, DateTime.Now, ("SSID", "HomeNet"));
            // Lets the clock move past the new events' times before the second run.
            Thread.Sleep(50);

            var records = Run().Records;
            // The event from the first run is not collected again.
            Assert.Equal(new[] { WifiDiagnosticChannel, WifiChannel }, records.Select(r => r.ChannelName).OrderBy(c => c));
            // A different SSID gives a different hash from the first test.
            Assert.Equal("cee6c7bdd35eadd0ed04e704df62796613d951b5f16fa068279ce31cc3d451a8", records.Single(r => r.ChannelName == WifiChannel).NetworkNameHash);
        }

        [Fact]
        public void RecordSerializesUnderNumberedNamesAndIgnoresTimeInEquality()
        {
            var a = new NetworkErrorDataClass { WinEventID = 1, Description = "d", RSSI = -50, DateTime = DateTime.Now };
            // a and b differ only in DateTime.
            var b = new NetworkErrorDataClass { WinEventID = 1, Description = "d", RSSI = -50, DateTime = DateTime.Now.AddDays(-1) };

            var json = JObject.FromObject(a);
            // Properties are named "1" to "10", not by their C# names.
            Assert.All(Enumerable.Range(1, 10), i => Assert.NotNull(json.Property(i.ToString())));
            Assert.Null(json.Property("WinEventID"));
            Assert.Equal("7.65", typeof(NetworkErrorDataClass).GetCustomAttribute<DataClassKeyAttribute>().Key);
            Assert.Equal("7.65", a.ClassVersion);
            // Equality and the hash code ignore DateTime, but they do include RSSI.
            Assert.Equal(a, b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            b.RSSI = -51;
            Assert.NotEqual(a, b);
        }

        [Fact]
        public void LeftOutLevelsOldEventsAndRepeatsAreNotCollected()
        {
            var time = DateTime.Now.AddHours(-1);
            // Two identical events at the same time should give one record.
            AddWifiEvent(time);
            AddWifiEvent(time);
            // Level 4 is Information, which the filter leaves out.
            AddWifiEvent(DateTime.Now.AddMinutes(-30), level: 4);
            AddWifiEvent(DateTime.Now.AddDays(-3651));

            var records = Run().Records;

            // The times are compared as UTC text to whole seconds, because reading the time back
            // gives local time.
            Assert.Equal(time.ToUniversalTime().ToString("s"), Assert.Single(records).DateTime.ToUniversalTime().ToString("s"));
        }

        [Fact]
        public void ChannelMissingFromTheEventLogIsSkippedAndOthersCollected()
        {
            AddWifiEvent(DateTime.Now.AddHours(-2));
            AddVpnEvent(DateTime.Now.AddHours(-1));

            var records = Run().Records;

            Assert.Equal(new[] { VpnChannel, WifiChannel }, records.Select(r => r.ChannelName).OrderBy(c => c));
        }

        [Fact]
        public void UnparsableStateLineFallsBackToLookbackDays()
        {
            // Only the Wifi mark cannot be read. The other kinds start from now and miss the
            // day-old events.
            _stateFile.WriteToFile($"Wifi#not a date\nWired#{DateTime.Now}\nVpn#{DateTime.Now}\n");
            AddWifiEvent(DateTime.Now.AddDays(-1));
            AddWiredEvent(DateTime.Now.AddDays(-1));
            AddVpnEvent(DateTime.Now.AddDays(-1));

            // Wifi falls back to its lookback, which this test expects to reach back at least one
            // day.
            Assert.Equal(WifiChannel, Assert.Single(Run().Records).ChannelName);
        }

        [Fact]
        public void MissingOrUnconvertibleEventDataGivesDefaultsAndFallbacks()
        {
            // There is no InterfaceDescription, SSID or BSSType item. RSSI does not parse, and
            // FailureReason is blank.
            AddEvent(WifiChannel, "Microsoft-Windows-WLAN-AutoConfig", 8002, 2, DateTime.Now.AddHours(-1),
                ("Description", "Fallback description"), ("RSSI", "abc"), ("FailureReason", " "), ("ReasonText", "Reason text"));

            var record = Assert.Single(Run().Records);

            Assert.Equal("Fallback description", record.Description);
            Assert.Equal(0, record.RSSI);
            // A blank FailureReason falls back to ReasonText.
            Assert.Equal("Reason text", record.Reason);
            Assert.Null(record.BSSType);
            // A hash is still stored even though the event has no SSID item.
            Assert.Equal("e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855", record.NetworkNameHash);
        }
    }
}
