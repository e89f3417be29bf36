// The host's part of the processor: the program loader hands the plug-in its system events, system
// information and logger factory, and constructs SystemConfig. It runs until Ctrl+C.
using System;
using System.IO;
using System.Threading;
using ElsaRen;
using RenravioInterfaces;
using Serilog.Core;

namespace Example
{
    public class Host : ISystemEvents, ISystemInformation, ILogger
    {
        public event EventHandler SystemStoping;

        public uint ApplicationNumber => 1;
        public string IpAddressLocation => Path.Combine(AppContext.BaseDirectory, "IpAddresses.json");
        public string MacAddress => "00:10:7f:00:00:01";

        public void AllowOtherAppsToRun()
        {
            Thread.Yield();
        }

        public Logger GenerateLogger(string name)
        {
            return CrestronSink.GenerateLogger.NewLogger(name, null, "example");
        }

        public static void Main()
        {
            var host = new Host();
            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };

            new SystemConfig(host, host, host);
            stopped.Wait();
            host.SystemStoping?.Invoke(host, EventArgs.Empty);
        }
    }
}
