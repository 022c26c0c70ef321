/*
 * Event IDs of the entries the client writes to the Windows event log.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Enums
{
    public enum WindowsEventCodes
    {
        GENERAL_EXECUTION_ERROR = 1000,
        CONFIGURATION_READ_ERROR,
        INVALID_CONFIGURATION_DATA,
        INVALID_DATA_PROVIDER_INFO,
        STATE_FILE_READ_ERROR,
        STATE_FILE_WRITE_ERROR,
        ERROR_GETTING_ALL_PROVIDERDATAQUERY,
        ERROR_GETTING_INVALID_PROVIDERDATAQUERY,
        ERROR_GETTING_NETWORK_ERROR_LOG_DATA,
        ERROR_GETTING_ALL_NETWORK_ERROR_LOG_DATA
    }
}
