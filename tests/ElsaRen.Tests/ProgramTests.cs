using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ElsaRen.Helpers;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;
using static ElsaRen.Tests.TestSystem;

namespace ElsaRen.Tests
{
    public class ProgramTests
    {
        [Fact]
        public async Task BuildsFromConfigAndServesVersionAndMetrics()
        {
            var port = FreePort();
            // Building again on the same port shows that Dispose releases the listener.
            Build(port: port);
            ProgramHelpers.Program.Dispose();
            Build(port: port);

            var version = typeof(ProgramHelpers).Assembly.GetName().Version.ToString();
            var client = await Connect("/version");
            Assert.Equal(version, await client.InvokeAsync<string>("GetVersionString"));
            Assert.Equal(version, Message(await client.InvokeAsync<JsonElement>("GetVersion")).GetString());
            var state = Message(await client.InvokeAsync<JsonElement>("SyncState")).GetString();
            // The synced state holds the second zone and the floating display as well.
            Assert.Contains("\"zone2\"", state);
            Assert.Contains("\"floating1\"", state);

            var http = new HttpClient();
            // The metric counts the clients on each hub. Because a disconnect is reported
            // asynchronously, the drop to 0 is polled.
            Assert.Matches("signalr_connected_clients\\{hub_name=\"version\"[^}]*\\} 1", await http.GetStringAsync(Url + "/metrics"));
            await client.DisposeAsync();
            WaitFor(() => Regex.IsMatch(http.GetStringAsync(Url + "/metrics").Result, "signalr_connected_clients\\{hub_name=\"version\"[^}]*\\} 0"));

            // A page from this processor may reach the hubs from a browser; one from another site may not.
            foreach (var (origin, allowed) in new[] { ("http://127.0.0.1:8080", true), ("http://example.com", false) })
            {
                var negotiate = new HttpRequestMessage(HttpMethod.Post, Url + "/version/negotiate?negotiateVersion=1");
                negotiate.Headers.Add("Origin", origin);
                Assert.Equal(allowed, (await http.SendAsync(negotiate)).Headers.Contains("Access-Control-Allow-Origin"));
            }
        }
    }
}
