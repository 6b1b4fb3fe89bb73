using Microsoft.Extensions.Logging;
using PMS.Shared.Core.Enums;

namespace PMS.Shared.Core.Helpers
{
    public static class Logging
    {
        /// <summary>
        /// Writes the severity, the calling method and the exception's message to the logger, or to
        /// the console's error stream when no logger is given.
        /// </summary>
        public static void Log(Exception exception, int severityLevel, ILogger logger, string methodName)
        {
            var severity = (SeverityLevel)severityLevel;

            if (logger != null)
            {
                logger.LogError(exception, "{SeverityLevel} in {MethodName}: {Message}", severity, methodName, exception.Message);
            }
            else
            {
                Console.Error.WriteLine($"{severity} in {methodName}: {exception.Message}");
            }
        }
    }
}
