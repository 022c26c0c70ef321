/*
 * Lets a provider store a network's name only as its SHA-256 hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Network
{
    public interface INetworkNameSha256Hash
    {
    }

    public static class NetworkNameSha256HashExtension
    {
        /// <summary>
        /// The SHA-256 of the name's UTF-8 bytes as lowercase hex; an empty string, logged, on failure.
        /// </summary>
        public static string GetSsidSha256Hash(this INetworkNameSha256Hash hasher, string networkName, ILog log, IEventLog eventLog)
        {
            try
            {
                return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(networkName))).ToLowerInvariant();
            }
            catch (Exception ex)
            {
                log?.Error($"Error while hashing network name. Exception :: {ex.Message}");
                eventLog?.LogWindowsEventError($"Error while hashing network name. Exception :: {ex.Message}",
                    WindowsEventCodes.GENERAL_EXECUTION_ERROR);
                return string.Empty;
            }
        }
    }
}
