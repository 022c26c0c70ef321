/*
 * The kind of network an event filter reads failures of.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Json.EventFilterV2
{
    public enum EventFilterChannelEnum
    {
        Wifi,
        Wired,
        Vpn
    }
}
