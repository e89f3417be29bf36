/*
 * Adapts Quartz's logging to SeriLogBridge, so scheduler messages go to the program's log.
 * GetLogger returns a delegate that Quartz calls with a level, a message factory, an exception and
 * format parameters; the delegate builds the text and picks the bridge method that matches the
 * level. Nested and mapped contexts are not supported and return no scope object.
 */
using System;
using Newtonsoft.Json;
using Quartz.Logging;
using ILogger = InterfaceHelpers.ILog;

namespace ElsaRen.Program.Scheduling
{
    public class CrestronLogProvider : ILogProvider
    {

        public Logger GetLogger(string name)
        {
            // Each logger keeps its own bridge, so it writes under the name it was asked for.
            var bridge = new SeriLogBridge(name);

            return (level, func, exception, parameters) =>
            {
                // A null message factory is how Quartz asks whether a level is enabled; returning
                // true reports every level as enabled, Trace included.
                if (func == null) return true;

                // The format parameters are appended as JSON after the message, not substituted
                // into it.
                var stringParams = JsonConvert.SerializeObject(parameters); 

                switch (level)
                {
                    case LogLevel.Trace:
                        // Trace messages are accepted but not written.
                        break;
                    case LogLevel.Debug:
                        bridge.Debug(func() + ", " + stringParams, exception);
                        break;
                    case LogLevel.Info:
                        bridge.Information(func() + ", " + stringParams, exception);
                        break;
                    case LogLevel.Warn:
                        bridge.Warning(func() + ", " + stringParams , exception);
                        break;
                    case LogLevel.Error:
                        bridge.Error(func() + ", " + stringParams , exception);
                        break;
                    case LogLevel.Fatal:
                        bridge.Fatal(func() + ", " + stringParams , exception);
                        break;
                    default:
                        // Only reached for a LogLevel value outside those handled above.
                        throw new ArgumentOutOfRangeException(nameof(level), level, null);
                }
                return true;
            };
        }
        public IDisposable OpenNestedContext(string message)
        {
            // Returns null instead of a disposable scope, so callers get no context object to
            // dispose.
            return null;
        }

        public IDisposable OpenMappedContext(string key, object value, bool destructure = false)
        {
            return null;
        }
    }
}
