/*
 * Runs a main system server that holds the channel rings, builds the program against it, and
 * drives zone1 through the one HR310 remote that gets built. Volume, mute, channel stepping, the
 * Custom presets and Power are each checked on both zone displays through Route(). Rings pushed
 * from the server over the channelring hub then change what the buttons pick. Disposing the
 * program must drop its connection to the server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Crestron.SimplSharpPro.Remotes;
using MainSystem;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using Xunit;
using static ElsaRen.Tests.TestSystem;

namespace ElsaRen.Tests
{
    public class Hr310Tests
    {
        [Fact]
        public async Task RemoteButtonsDriveTheZone()
        {
            // The data file maps zone1 to ring1 and carries the source names, so the remote's
            // channels come from ring1: src-a, src-b, src-c.
            var mainPort = FreePort();
            var data = Path.GetTempFileName();
            File.WriteAllText(data, new JObject
            {
                ["Areas"] = new JObject { ["zone1"] = "ring1" },
                ["Rings"] = JObject.Parse("{ ring1: ['src-a', 'src-b', 'src-c'], ring2: ['src-c'] }"),
                ["SourceConfig"] = Config.SourceList()
            }.ToString());
            using var mainSystem = new MainSystemServer($"http://127.0.0.1:{mainPort}", data);

            var config = Config.Program();
            // The second remote names a gateway that does not exist: it is passed over.
            config["Hr310"] = JArray.Parse("[ { Id: 'remote1', GatewayId: 'gw1', RfId: '05', ZoneId: 'zone1', BUttonConfig: {} }, { Id: 'remote2', GatewayId: 'gw9', RfId: '06', ZoneId: 'zone1' } ]");
            ((JArray)config["Sources"]).Add(JObject.Parse("{ Id: 'src-c', IpAddress: '127.0.0.1', Port: '33' }"));
            ((JArray)config["Sources"]).Add(JObject.Parse("{ Id: 'src-d', IpAddress: '127.0.0.4', Port: '34' }"));
            ((JArray)config["Zones"][0]["Video"][1]["AvailableSourceId"]).Add(JObject.Parse("{ Id: 'src-d', Input: 1 }"));
            // Both displays get src-c, so every ring1 entry can be routed; src-d is added only to
            // disp2, the NVX.
            foreach (var display in config["Zones"][0]["Video"])
            {
                ((JArray)display["AvailableSourceId"]).Add(JObject.Parse("{ Id: 'src-c', Input: 3 }"));
            }

            var program = Build(config, mainIp: Address(mainPort));
            // Single() also proves the remote with the unknown gateway was not built.
            var remote = program.Cs.Devices.OfType<Hr310>().Single();
            var zone = program.Zones["zone1"];
            // Returns the shared route only when both displays agree, so every channel assert
            // checks both of them.
            string Route() => program.Displays["disp1"].GetRoute() == program.Displays["disp2"].GetRoute() ? program.Displays["disp1"].GetRoute() : "displays differ";

            // The asserts expect 6 after two presses up and 3 after one down, a step of 3 percent
            // per press.
            remote.Press(remote.VolumeUp);
            remote.Press(remote.VolumeUp);
            Assert.Equal(6, zone.GetVolumePercent());
            remote.Press(remote.VolumeDown);
            Assert.Equal(3, zone.GetVolumePercent());
            remote.Press(remote.Mute);
            Assert.True(zone.GetMuteState());

            // Up and Down step through ring1 and wrap at the ends (src-c up gives src-a, src-a
            // down gives src-c); Custom1 and Custom3 jump to the first and third entries.
            remote.Press(remote.ChannelUp);
            Assert.Equal("src-b", Route());
            remote.Press(remote.ChannelUp);
            Assert.Equal("src-c", Route());
            remote.Press(remote.ChannelDown);
            Assert.Equal("src-b", Route());
            remote.Press(remote.Custom3);
            Assert.Equal("src-c", Route());
            remote.Press(remote.ChannelUp);
            Assert.Equal("src-a", Route());
            remote.Press(remote.ChannelDown);
            Assert.Equal("src-c", Route());
            remote.Press(remote.Custom1);
            remote.Press(remote.ChannelUp);
            Assert.Equal("src-b", Route());

            // Power must clear both displays and the zone's audio route, which is set here first
            // so the clearing can be seen.
            zone.SetARoute(2, false);
            remote.Press(remote.Power);
            Assert.Equal(NoSource, Route());
            Assert.Equal(NoSource, zone.GetARoute());

            // A push for another ring changes nothing; one for the zone's ring replaces its channels.
            var probe = new HubConnectionBuilder().WithUrl($"http://127.0.0.1:{mainPort}/channelring").Build();
            // The probe only shows that a push has left the server; the sleep gives the program
            // time to receive it too before the press that must not change anything.
            await probe.StartAsync();
            var pushed = new SemaphoreSlim(0);
            probe.On<string, List<string>>("ChannelRingUpdated", (ring, channels) => pushed.Release());
            mainSystem.UpdateRing("ring2", new List<string> { "src-b" });
            Assert.True(await pushed.WaitAsync(5000));
            Thread.Sleep(300);
            remote.Press(remote.Custom1);
            Assert.Equal("src-a", Route());
            // The new ring arrives asynchronously, so Custom1 is pressed again until it picks
            // src-c, the new first entry.
            mainSystem.UpdateRing("ring1", new List<string> { "src-c", "src-b" });
            WaitFor(() =>
            {
                remote.Press(remote.Custom1);
                return Route() == "src-c";
            });

            // A channel that only the second display offers still reaches it.
            mainSystem.UpdateRing("ring1", new List<string> { "src-d" });
            // src-d exists only on disp2, so Route() would report "displays differ"; disp2 is
            // checked directly.
            WaitFor(() =>
            {
                remote.Press(remote.Custom1);
                return program.Displays["disp2"].GetRoute() == "src-d";
            });

            // Disposed, the remote leaves the main system.
            await probe.DisposeAsync();
            // Waits until no TCP connection to the server's port is still established.
            program.Dispose();
            WaitFor(() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .All(c => c.RemoteEndPoint.Port != mainPort || c.State != TcpState.Established));
        }
    }
}
