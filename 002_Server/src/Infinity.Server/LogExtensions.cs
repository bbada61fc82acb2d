/*
 * Turns a configuration string into a Serilog level, accepting any casing plus the extra names
 * Critical and Off.
 */
using Microsoft.Extensions.Options;
using Serilog.Events;
using System.Globalization;

namespace Infinity.Server
{
    public class LogExtensions
    {
        /// <summary>
        /// pull in log level from configuration. eg critical or off
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="configurationKey"></param>
        /// <returns></returns>
        public static LogEventLevel LogLevelFromConfig(IConfiguration configuration, string configurationKey)
        {
            // A missing key yields Debug; an empty value falls through to Information below.
            string logLevel = configuration.GetValue(configurationKey, LogEventLevel.Debug.ToString());

            if (string.IsNullOrEmpty(logLevel))
            {
                logLevel = LogEventLevel.Information.ToString();
            }

            // Normalises casing, so "WARNING" becomes "Warning", which Enum.Parse accepts.
            logLevel = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(logLevel.ToLower());

            if (logLevel == "Critical")
            {
                return LogEventLevel.Fatal;
            }

            if (logLevel == "Off")
            {
                return LevelAlias.Off;
            }

            // A name that is not a LogEventLevel member, such as "Trace", makes Enum.Parse throw
            // ArgumentException.
            return (LogEventLevel)Enum.Parse(typeof(LogEventLevel), logLevel);
        }
    }
}
