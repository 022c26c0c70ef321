/*
 * Writes warnings and errors to the Windows event log.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    public interface IEventLog
    {
        void LogWindowsEventWarning(string message, WindowsEventCodes code);

        void LogWindowsEventError(string message, WindowsEventCodes code);
    }
}
