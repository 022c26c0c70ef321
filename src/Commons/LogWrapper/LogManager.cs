/*
 * Hands out loggers that write level, type name and message to standard error, so that standard
 * output stays free for the program's results.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new ConsoleErrorLog(type.Name);
        }

        private class ConsoleErrorLog : ILog
        {
            private readonly string _typeName;

            public ConsoleErrorLog(string typeName)
            {
                _typeName = typeName;
            }

            public void Debug(string message) => Write("DEBUG", message);

            public void Info(string message) => Write("INFO", message);

            public void Warn(string message) => Write("WARN", message);

            public void Error(string message) => Write("ERROR", message);

            private void Write(string level, string message)
            {
                Console.Error.WriteLine($"{level} {_typeName} - {message}");
            }
        }
    }
}
