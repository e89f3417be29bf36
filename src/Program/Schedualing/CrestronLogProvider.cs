using System;
using Newtonsoft.Json;
using Quartz.Logging;
using ILogger = InterfaceHelpers.ILog;

namespace ElsaRen.Program.Schedualing
{
    /// <summary>
    /// Routes Quartz.NET logging into Serilog through SeriLogBridge.
    /// </summary>
    public class CrestronLogProvider : ILogProvider
    {

        public Logger GetLogger(string name)
        {
            // Bridge is a single field, so each GetLogger call replaces it and every logger
            // returned earlier writes under the newest name.
            Bridge = new SeriLogBridge(name);

            return (level, func, exception, parameters) =>
            {
                // Returning true for a null message lets Quartz treat every level as enabled.
                if (func == null) return true;

                // The parameters are appended as JSON after the message instead of being formatted
                // into it.
                var stringParams = JsonConvert.SerializeObject(parameters); 

                switch (level)
                {
                    case LogLevel.Trace:
                        // Trace messages are dropped.
                        break;
                    case LogLevel.Debug:
                        Bridge.Debug(func() + ", " + stringParams, exception);
                        break;
                    case LogLevel.Info:
                        Bridge.Information(func() + ", " + stringParams, exception);
                        break;
                    case LogLevel.Warn:
                        Bridge.Warning(func() + ", " + stringParams , exception);
                        break;
                    case LogLevel.Error:
                        Bridge.Error(func() + ", " + stringParams , exception);
                        break;
                    case LogLevel.Fatal:
                        Bridge.Fatal(func() + ", " + stringParams , exception);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(level), level, null);
                }
                return true;
            };
        }
        public IDisposable OpenNestedContext(string message)
        {
            return null;
        }

        public IDisposable OpenMappedContext(string key, object value, bool destructure = false)
        {
            return null;
        }

        private SeriLogBridge Bridge { get; set; }
    }
}
