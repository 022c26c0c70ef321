/*
 * Reads named fields out of a ProviderDataQuery and turns them into values for a network failure
 * record. Every public getter goes through GetValue, which tries one or more field names in order
 * and converts the first non-blank one. Read and conversion errors are swallowed, so callers get
 * default values (null for strings, 0 for ints) instead of exceptions.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.NetworkError
{
    internal static class NetworkErrorDataQueryExtension
    {
        /// <summary>
        /// Tries InterfaceDescription, then Adapter; only when both are blank does it fall back to
        /// Description, which may still come back null.
        /// </summary>
        public static string GetDescription(this ProviderDataQuery dataQuery)
        {
            string desc = GetValue<string>(dataQuery, "InterfaceDescription", "Adapter") ?? string.Empty;

            if (!string.IsNullOrWhiteSpace(desc))
            {
                return desc;
            }

            return GetValue<string>(dataQuery, "Description");
        }

        public static string GetAdapterName(this ProviderDataQuery dataQuery)
        {
            // Trimmed and lowercased so the comparisons below ignore case and padding. Any
            // provider other than the two auto-config ones maps to an empty string, not null.
            string providerName = (GetValue<string>(dataQuery, "ProviderName") ?? string.Empty).Trim().ToLower();

            if (!string.IsNullOrWhiteSpace(providerName))
            {
                if (providerName == "Microsoft-Windows-WLAN-AutoConfig".ToLower())
                {
                    return "Wi-Fi";
                }
                if (providerName == "Microsoft-Windows-Wired-AutoConfig".ToLower())
                {
                    return "Ethernet";
                }
            }

            return string.Empty;
        }

        public static string GetNetworkName(this ProviderDataQuery dataQuery)
        {
            return GetValue<string>(dataQuery, "SSID");
        }

        public static string GetBSSType(this ProviderDataQuery dataQuery)
        {
            return GetValue<string>(dataQuery, "BSSType");
        }

        public static string GetReason(this ProviderDataQuery dataQuery)
        {
            return GetValue<string>(dataQuery, "FailureReason", "ReasonText");
        }

        /// <summary>
        /// Gives 0 when RSSI is missing or not integer text; for example "abc" makes
        /// Convert.ChangeType throw, and GetValue swallows it.
        /// </summary>
        public static int GetRSSIValue(this ProviderDataQuery dataQuery)
        {
            return GetValue<int>(dataQuery, "RSSI");
        }

        public static string GetConnectionMode(this ProviderDataQuery dataQuery)
        {
            return GetValue<string>(dataQuery, "ConnectionMode");
        }

        private static T GetValue<T>(ProviderDataQuery dataQuery, params string[] keys)
        {
            T result = default;
            try
            {
                foreach (var key in keys)
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(key))
                            continue;
                        var extractedText = dataQuery.ReadString(key);
                        if (!string.IsNullOrWhiteSpace(extractedText))
                        {
                            // A conversion error here is caught by the inner handler, so the loop
                            // moves on to the next key instead of giving up. For keys
                            // FailureReason then ReasonText, a blank or unconvertible first value
                            // falls through to the second.
                            result = (T)Convert.ChangeType(extractedText, typeof(T));
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
            catch (Exception)
            {
                //ignore
            }

            return result;
        }
    }
}
