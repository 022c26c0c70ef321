/*
 * Defines the record sent for one network connection failure, a DataClass registered under the
 * class key "7.65". Its fields serialize with Newtonsoft.Json under short numeric names "1" to
 * "10" instead of property names. Equality and hashing cover those ten fields and leave DateTime
 * out, so two records differing only in time compare equal and hash alike. ToString puts every
 * field, including the time, on one line.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.NetworkError
{
    [DataClassKey(DATA_CLASS_ID)]
    public class NetworkErrorDataClass : DataClass
    {
        /// <summary>
        /// Used both as the DataClassKey argument and as ClassVersion, so the two stay identical.
        /// </summary>
        private const string DATA_CLASS_ID = "7.65";
        public override string ClassVersion => DATA_CLASS_ID;

        /// <summary>
        /// Overrides the base timestamp; it is left out of Equals and GetHashCode.
        /// </summary>
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// Event ID registered in Windows Event Logs
        /// </summary>
        [JsonProperty("1")]
        public uint WinEventID { get; set; }

        /// <summary>
        /// Interface description. The value in EventData node
        /// </summary>
        [JsonProperty("2")]
        public string Description { get; set; }

        /// <summary>
        /// Correpsonds to the ProviderName in the Event.
        /// </summary>
        [JsonProperty("3")]
        public string AdapterName { get; set; }

        /// <summary>
        /// Connected (SSID), Associated, Unassociated, Connected, Disconnected, Roam, Disassociated.	
        /// </summary>
        [JsonProperty("4")]
        public string ConnectionMode { get; set; }

        /// <summary>
        /// Only exists for Wireless. SSID in hash or string.
        /// </summary>
        [JsonProperty("5")]
        public string NetworkName { get; set; }

        /// <summary>
        /// Wireless only
        /// </summary>
        [JsonProperty("6")]
        public string NetworkNameHash { get; set; }

        /// <summary>
        /// Infrastructure or Ad-Hoc for Wireless only
        /// </summary>
        [JsonProperty("7")]
        public string BSSType { get; set; }

        /// <summary>
        /// Not available for Ethernet	
        /// </summary>
        [JsonProperty("8")]
        public string Reason { get; set; }

        /// <summary>
        /// Received Signal Strength Intensity of AP. In Units of dBm  (ie. 55 = -55dBm) Wireless Only. For Ethernet this value will be 0
        /// </summary>
        [JsonProperty("9")]
        public int RSSI { get; set; }

        /// <summary>
        /// Like the other numbered fields, it takes part in Equals and GetHashCode.
        /// </summary>
        [JsonProperty("10")]
        public string ChannelName { get; set; }

        /// <summary>
        /// Builds a single line of "Name :: value;" pairs, ending with a line break from
        /// AppendLine; null strings print as empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Datetime :: {DateTime}; "
                    + $"WinEventID :: {WinEventID}; "
                    + $"Description :: {Description}; "
                    + $"AdapterName :: {AdapterName}; "
                    + $"ConnectionMode :: {ConnectionMode}; "
                    + $"NetworkName :: {NetworkName}; "
                    + $"NetworkNameHash :: {NetworkNameHash}; "
                    + $"BSSType :: {BSSType}; "
                    + $"Reason :: {Reason}; "
                    + $"RSSI :: {RSSI}; "
                    + $"ChannelName :: {ChannelName};")
                ;
            return sb.ToString();
        }


        protected bool Equals(NetworkErrorDataClass other)
        {
            return WinEventID == other.WinEventID
                && Description == other.Description
                && AdapterName == other.AdapterName
                && ConnectionMode == other.ConnectionMode
                && NetworkName == other.NetworkName
                && NetworkNameHash == other.NetworkNameHash
                && BSSType == other.BSSType
                && Reason == other.Reason
                && RSSI == other.RSSI
                && ChannelName == other.ChannelName;
        }

        /// <summary>
        /// The exact type check means an instance of a derived type is never equal to a plain
        /// NetworkErrorDataClass, even with the same field values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((NetworkErrorDataClass)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the repeated multiplications wrap around instead of throwing under a
            // checked build. Null strings hash to 0 through EqualityComparer<string>.Default. The
            // fields match those in Equals, so equal records always get equal hashes.
            unchecked
            {
                var hashCode = (1785123710 * -1521134295) + WinEventID.GetHashCode();
                hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Description);
                hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(AdapterName);
                hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(ConnectionMode);
                hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(NetworkName);
                hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(NetworkNameHash);
                hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(BSSType);
                hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Reason);
                hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(ChannelName);
                hashCode = (hashCode * -1521134295) + RSSI.GetHashCode();
                return hashCode;
            }
        }
    }
}
