/*
 * Drives the zone audio hub end to end over two SignalR connections: one invokes the volume, mute,
 * route and source methods, and the other receives the broadcasts those calls cause. Each step
 * checks the reply, the broadcast and the built program's zones, gains and routers. Later steps
 * rely on the state earlier ones left, such as zone1 being routed to src-a before the route is
 * turned off.
 */
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;
using static ElsaRen.Tests.TestSystem;

namespace ElsaRen.Tests
{
    public class ZoneAudioTests
    {
        [Fact]
        public async Task VolumeMuteAndRoutesOfAZone()
        {
            // Build runs before any connection so the hub has zones to act on, and its result is
            // kept so gains and routers can be inspected directly.
            var program = Build();
            var client = await Connect("/zoneaudio");
            // A second connection listens for the broadcasts that the first connection's calls
            // cause.
            var other = await Connect("/zoneaudio");

            // Next is started before the invoke and awaited after it, so the broadcast the call
            // triggers is caught; the level is read from index 1 of its arguments.
            var volumeChanged = Next(other, "VolumeChanged", 3);
            // Setting 50 percent on zone1 is expected to come back both as level 50 and as -40 dB.
            var reply = await client.InvokeAsync<JsonElement>("SetVolumePercent", "zone1", 50, 0);
            Assert.Equal(50, Message(reply, index: 1).GetProperty("level").GetInt32());
            Assert.Equal(-40, Message(reply, index: 2).GetProperty("level_Db").GetDouble());
            Assert.Equal("50", (await volumeChanged)[1].ToString());
            // Setting by dB works the other way: -10 dB on zone2 is expected to read back as 75
            // percent.
            reply = await client.InvokeAsync<JsonElement>("SetVolumeDb", "zone2", -10, 0);
            Assert.Equal(75, Message(reply, index: 1).GetProperty("level").GetInt32());
            // The dictionary form answers once per requested zone, keyed by zone name.
            var volumes = await client.InvokeAsync<JsonElement>("GetVolumeDict", new[] { "zone1", "zone2" });
            Assert.Equal(50, Message(volumes.GetProperty("zone1")).GetProperty("level").GetInt32());
            Assert.Equal(-10, Message(volumes.GetProperty("zone2"), index: 1).GetProperty("level_Db").GetDouble());
            // The main volume is the gain MainVolumeName names, not the zone's other gain.
            Assert.Equal(0, program.Zones["zone1"].Gain.Single(g => g.Id == "g2").GetVolumePercent());

            var muteChanged = Next(other, "MuteChanged", 2);
            await client.InvokeAsync<JsonElement>("SetMute", "zone1", true);
            Assert.True((await muteChanged)[1].GetBoolean());
            Assert.True(Message(await client.InvokeAsync<JsonElement>("GetMute", "zone1")).GetProperty("route_5002").GetBoolean());
            // zone2 was never muted, so its route reads false while zone1's reads true.
            Assert.False(Message((await client.InvokeAsync<JsonElement>("GetMuteDict", new[] { "zone2" })).GetProperty("zone2")).GetProperty("route_5002").GetBoolean());

            // A stereo source goes to every router of the zone, any other to the first alone.
            var routerChanged = Next(other, "RouterChanged", 3);
            reply = await client.InvokeAsync<JsonElement>("SetAudioRoute", "zone1", "src-a");
            Assert.Equal("src-a", Message(reply, index: 1).GetProperty("route_5002").GetString());
            Assert.Equal("src-a", (await routerChanged)[2].GetString());
            var routers = program.Zones["zone1"].AudioRouter;
            // src-a reaches every router as input 1, while src-b below moves only the first router
            // to input 2 and leaves the second on 1.
            Assert.Equal(new[] { 1.0, 1.0 }, routers.Values.Select(r => r.GetRoute()));
            await client.InvokeAsync<JsonElement>("SetAudioRoute", "zone1", "src-b");
            Assert.Equal(new[] { 2.0, 1.0 }, routers.Values.Select(r => r.GetRoute()));
            // The shared route reads back the last source set, and zone2, never routed, reports
            // NoSource.
            Assert.Equal("src-b", Message(await client.InvokeAsync<JsonElement>("GetAudioRoute", "zone1")).GetProperty("shared_Audio_Route").GetString());
            Assert.Equal(NoSource, Message((await client.InvokeAsync<JsonElement>("GetAudioRouteDict", new[] { "zone2" })).GetProperty("zone2")).GetProperty("shared_Audio_Route").GetString());

            // Routing to NoSource sets the first router to 0, while SetAudioRouteOff, called after
            // src-a is routed again, sets every router to 0.
            reply = await client.InvokeAsync<JsonElement>("SetAudioRoute", "zone1", NoSource);
            Assert.Equal(NoSource, Message(reply, index: 1).GetProperty("route_5002").GetString());
            Assert.Equal(0, routers["r1"].GetRoute());
            await client.InvokeAsync<JsonElement>("SetAudioRoute", "zone1", "src-a");
            reply = await client.InvokeAsync<JsonElement>("SetAudioRouteOff", "zone1");
            Assert.Equal(NoSource, Message(reply, index: 1).GetProperty("route_5002").GetString());
            Assert.Equal(new[] { 0.0, 0.0 }, routers.Values.Select(r => r.GetRoute()));

            // Available sources differ by zone: zone2 lists src-b and src-c, and zone1's
            // dictionary entry is src-a.
            Assert.Equal(new[] { "src-b", "src-c" }, (await client.InvokeAsync<JsonElement>("GetAvailableSources", "zone2"))
                .GetProperty("message").EnumerateArray().Select(s => s.GetString()));
            Assert.Equal("src-a", Message((await client.InvokeAsync<JsonElement>("GetAvailableSourcesDict", new[] { "zone1" })).GetProperty("zone1")).GetString());

            // An unknown zone gets an error reply that lists the two configured zones, and a
            // source the zone does not offer gets its own error.
            reply = await client.InvokeAsync<JsonElement>("GetVolume", "nowhere");
            Assert.Equal("Room not found", Message(reply, "Error").GetProperty("error").GetString());
            Assert.Equal(2, Message(reply, "Error", 1).GetProperty("available_Zones").GetArrayLength());
            reply = await client.InvokeAsync<JsonElement>("SetAudioRoute", "zone2", "src-a");
            Assert.Equal("Available Source not found", Message(reply).GetProperty("error").GetString());
        }
    }
}
