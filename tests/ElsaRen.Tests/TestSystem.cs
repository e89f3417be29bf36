/*
 * Each test gets a fresh program from Build. Build disposes the one held in the static
 * ProgramHelpers, picks a loopback port and round-trips anonymous config objects through JSON into
 * the program's own config types. It also swaps in a new Logs sink, so a test sees only its own
 * program's messages. Url changes on every Build, so Connect reaches the latest program. Next
 * subscribes before a test acts, Message and Status check the CwsResponse shape, and WaitFor polls
 * state that changes on other threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;
using ElsaRen.Program;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

// The program is one static object, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElsaRen.Tests
{
    /// <summary>
    /// Builds the program behind the licence check from a config the tests write, every address on
    /// 127.0.0.1, and talks to its hubs.
    /// </summary>
    public static class TestSystem
    {
        public const string NoSource = "00000000-0000-0000-0000-000000000000";

        public static string Url { get; private set; }

        public static Logs Log { get; private set; }

        /// <summary>
        /// Serves as both the logger factory handed to the program and the Serilog sink of every
        /// logger it makes, so all named loggers feed one list of rendered text without names or
        /// levels.
        /// </summary>
        public class Logs : RenravioInterfaces.ILogger, ILogEventSink
        {
            public List<string> Messages { get; } = new();

            public Logger GenerateLogger(string name) => new LoggerConfiguration().WriteTo.Sink(this).CreateLogger();

            public void Emit(LogEvent logEvent)
            {
                // The program may log from several threads, so adds are serialized on the list
                // itself.
                lock (Messages) Messages.Add(logEvent.RenderMessage());
            }
        }

        public static int FreePort()
        {
            // Port 0 asks the operating system for any unused port; the listener is stopped at
            // once so the program can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static IpAddressData Address(int port) => new() { IpAddress = "127.0.0.1", Webport = port, Type = IpAddressesType.Sub };

        /// <summary>
        /// Disposes the running program, as SystemConfig does, and builds the next from the config.
        /// </summary>
        public static SystemProgram Build(object program = null, object sources = null, IpAddressData mainIp = null, int port = 0)
        {
            ProgramHelpers.Program?.Dispose();
            port = port == 0 ? FreePort() : port;
            // The program is wrapped with a new Id in the shape ProgramJson reads; null arguments
            // fall back to the Config defaults.
            var programJson = JsonConvert.SerializeObject(new { Id = Guid.NewGuid(), Program = program ?? Config.Program() });
            var sourcesJson = JsonConvert.SerializeObject(sources ?? Config.SourceList());
            Log = new Logs();
            // System information and events are null; CreateSystemProgram uses only the logger,
            // addresses, sources and program, and passes mainIp straight to Start.
            ProgramHelpers.CreateSystemProgram(null, null, Log, Address(port),
                JsonConvert.DeserializeObject<SourceMainConfig>(sourcesJson), JsonConvert.DeserializeObject<ProgramJson>(programJson), mainIp);
            Url = $"http://127.0.0.1:{port}";
            return ProgramHelpers.Program;
        }

        public static async Task<HubConnection> Connect(string hub)
        {
            var connection = new HubConnectionBuilder().WithUrl(Url + hub).Build();
            await connection.StartAsync();
            return connection;
        }

        /// <summary>
        /// The first message entry of a CwsResponse, after checking its status.
        /// </summary>
        public static JsonElement Message(JsonElement response, string status = "Success", int index = 0)
        {
            Status(response, status);
            return response.GetProperty("message")[index];
        }

        public static void Status(JsonElement response, string status)
        {
            Assert.Equal(status, response.GetProperty("status").GetString());
        }

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            // The condition is checked before the deadline, so an already true condition returns
            // at once; passing the deadline fails the test.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Starts listening for one event of a hub; the task ends with its arguments.
        /// </summary>
        public static Task<JsonElement[]> Next(HubConnection connection, string method, int arguments)
        {
            // Continuations run off the SignalR receive callback, so an awaiting test cannot block
            // that connection.
            var received = new TaskCompletionSource<JsonElement[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            IDisposable subscription = null;
            subscription = connection.On(method, Enumerable.Repeat(typeof(JsonElement), arguments).ToArray(), args =>
            {
                // The handler removes itself, so only the first matching call fills the task;
                // TrySetResult ignores any later one.
                subscription.Dispose();
                received.TrySetResult(args.Cast<JsonElement>().ToArray());
                return Task.CompletedTask;
            });
            // The caller gets a TimeoutException if no event arrives within 10 seconds.
            return received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
    }
}
