/*
 * Exercises the zone video hub against fake devices: displays behind Visionary and NVX decoders,
 * the Visionary poller hub, and a video wall whose values reach a bridge. The first test follows
 * display routing through serial or CEC commands, decoder stream settings, volume keys, power off,
 * poll feedback and source lists. The second stages wall presets and layers in a preview and
 * checks that they become current and appear on the bridge only after a take. Steps build on one
 * another, so reordering them changes what later assertions see.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using bridge_common;
using Crestron.SimplSharpPro.DM.Streaming;
using Microsoft.AspNetCore.SignalR.Client;
using Visionary;
using Xunit;
using static ElsaRen.Tests.TestSystem;

namespace ElsaRen.Tests
{
    public class ZoneVideoTests
    {
        [Fact]
        public async Task DisplaysRouteTurnOffAndSendVolume()
        {
            var program = Build();
            // Created[^2] is the next-to-last decoder made during Build, which the assertions
            // treat as disp1's; Created[^1] is checked for polling at the end.
            var tv = VisionDecoder.Created[^2];
            // Single fails the test unless Build made exactly one NVX device, the one behind
            // disp2.
            var nvx = program.Cs.Devices.OfType<DmNvx360>().Single();
            var client = await Connect("/zonevideo");

            // RS-232 display behind a Visionary decoder.
            var reply = await client.InvokeAsync<JsonElement>("SetRoute", "disp1", "src-b");
            Assert.True(Message(reply).GetProperty("success").GetBoolean());
            Assert.Equal("src-b", Message(reply, index: 1).GetProperty("currentSource").GetString());
            // The RS-232 display gets PON and then IN2 as serial strings, and its decoder is
            // pointed at the source's stream host with video enabled.
            Assert.Equal(new[] { "PON", "IN2" }, tv.SerialSent);
            Assert.Equal("localhost", tv.StreamHost);
            Assert.True(tv.VideoEnabled);

            // CEC display behind an NVX decoder.
            reply = await client.InvokeAsync<JsonElement>("SetRouteDict", new[] { "disp2" }, "src-a");
            Assert.True(Message(reply.GetProperty("disp2")).GetProperty("success").GetBoolean());
            // The CEC path sends power and input through the NVX output's CEC channel in that
            // order, then sets the decoder's server URL to the source's address.
            Assert.Equal(new[] { "CEC-ON", "CEC-IN1" }, nvx.HdmiOut.StreamCec.Send.Sent);
            Assert.Equal("127.0.0.1", nvx.Control.ServerUrl.StringValue);
            Assert.True(nvx.HdmiOut.Enabled);
            Assert.Equal("src-a", Message(await client.InvokeAsync<JsonElement>("GetRoute", "disp2")).GetProperty("currentSource").GetString());
            Assert.Equal("src-b", Message((await client.InvokeAsync<JsonElement>("GetRouteDict", new[] { "disp1" })).GetProperty("disp1")).GetProperty("currentSource").GetString());

            // Volume keys act as press and release: a press sends one code and a release sends
            // another; the mute toggle sends its code followed by the same release code. Skip(2)
            // drops the earlier power and input commands.
            Assert.True(Message(await client.InvokeAsync<JsonElement>("SetVolumeUp", "disp2", true)).GetProperty("success").GetBoolean());
            await client.InvokeAsync<JsonElement>("SetVolumeUp", "disp2", false);
            await client.InvokeAsync<JsonElement>("SetVolumeDn", "disp2", true);
            await client.InvokeAsync<JsonElement>("SetMuteToggle", "disp2");
            Assert.Equal(new[] { "\x44\x41", "\x45", "\x44\x42", "\x44\x43", "\x45" }, nvx.HdmiOut.StreamCec.Send.Sent.Skip(2));
            // The serial display disp1 answers volume and mute calls with success false.
            Assert.False(Message(await client.InvokeAsync<JsonElement>("SetVolumeUp", "disp1", true)).GetProperty("success").GetBoolean());
            Assert.False(Message(await client.InvokeAsync<JsonElement>("SetMuteToggle", "disp1")).GetProperty("success").GetBoolean());

            // Turning the display off clears its source, sends POF last and disables the decoder's
            // video.
            reply = await client.InvokeAsync<JsonElement>("DisplayOff", "disp1");
            Assert.Equal(NoSource, Message(reply).GetProperty("currentSource").GetString());
            Assert.Equal("POF", tv.SerialSent.Last());
            Assert.False(tv.VideoEnabled);

            // A poller reports a decoder's status: the stream host it plays sets the display's source,
            // and a failed poll is logged.
            var visionary = await Connect("/visionary");
            // The poll reply carries JSON inside a string; a StreamHost equal to the address the
            // NVX decoder was given for src-a sets disp1's route to src-a.
            await visionary.InvokeAsync("UpdateVisionary", new { DisplayId = "disp1", Success = true, Response = "{\"StreamHost\":\"127.0.0.1\"}" });
            Assert.Equal("src-a", program.Displays["disp1"].GetRoute());
            // A poll with Success false is logged under the display's id.
            await visionary.InvokeAsync("UpdateVisionary", new { DisplayId = "disp1", Success = false });
            Assert.Contains("Display \"disp1\" did not answer its poll", Log.Messages);

            Assert.Equal(new[] { "src-a", "src-b" }, (await client.InvokeAsync<JsonElement>("GetAvailableSources", "disp1"))
                .GetProperty("message").EnumerateArray().Select(s => s.GetString()));
            // floating1's dictionary entry is read as the single string src-c.
            Assert.Equal("src-c", Message((await client.InvokeAsync<JsonElement>("GetAvailableSourcesDict", new[] { "floating1" })).GetProperty("floating1")).GetString());

            // A source the display does not offer, and a display that does not exist.
            Assert.False(Message(await client.InvokeAsync<JsonElement>("SetRoute", "disp1", "src-c")).GetProperty("success").GetBoolean());
            // For an unknown display, only the presence of the error reply is checked.
            Message(await client.InvokeAsync<JsonElement>("SetRoute", "nowhere", "src-a"), "Error");

            // The poll job runs for every display, beside the poll the decoder gets when it is made.
            WaitFor(() => tv.PollCount >= 2 && VisionDecoder.Created[^1].PollCount >= 2);
        }

        [Fact]
        public async Task VideoWallPresetsAndLayersGoOnTheBridgeWhenTaken()
        {
            Build();
            var client = await Connect("/zonevideo");
            // The test plays the client side of the videowalls bridge object, so feedback the
            // program sets on that object arrives through OnFeedbackChange.
            var otherSide = Bridge.GetOrCreateBridgeObject("videowalls", 40, "video wall processor", BridgeObjectSide.Client);
            // The dictionary is keyed by join number and keeps the last ushort value seen on each
            // join.
            var seen = new Dictionary<uint, ushort>();
            otherSide.OnFeedbackChange += data => seen[data.JoinNumber] = data.UShortValue;

            // A preset set on the wall is only staged: the preview reads 3 while the current
            // preset stays 0 until the take.
            Assert.True(Message(await client.InvokeAsync<JsonElement>("SetVideoWallPreset", "wall1", 3)).GetProperty("success").GetBoolean());
            Assert.Equal(3, Message(await client.InvokeAsync<JsonElement>("GetVideoWallPreviewPreset", "wall1")).GetProperty("newPreset").GetInt32());
            Assert.Equal(0, Message(await client.InvokeAsync<JsonElement>("GetVideoWallPreset", "wall1")).GetProperty("newPreset").GetInt32());
            await client.InvokeAsync<JsonElement>("TakeVideoWallPresets", "wall1");
            Assert.Equal(3, Message(await client.InvokeAsync<JsonElement>("GetVideoWallPreset", "wall1")).GetProperty("newPreset").GetInt32());
            // After the take, join 0 carries the preset number 3.
            Assert.Equal(3, seen[0]);

            // Layers follow the same preview-then-take order, one per display on the wall.
            Assert.True(Message(await client.InvokeAsync<JsonElement>("SetVideoWallLayer", "wall1", "disp1", "src-b")).GetProperty("success").GetBoolean());
            Assert.Equal("src-b", Message(await client.InvokeAsync<JsonElement>("GetVideoWallPreviewLayer", "wall1", "disp1")).GetProperty("routeDict").GetString());
            Assert.Equal(NoSource, Message(await client.InvokeAsync<JsonElement>("GetVideoWallLayer", "wall1", "disp1")).GetProperty("routeDict").GetString());
            await client.InvokeAsync<JsonElement>("TakeVideoWallLayer", "wall1");
            // After the take, disp1 reads src-b, and floating1, never set, reads NoSource.
            var layers = Message(await client.InvokeAsync<JsonElement>("GetVideoWallLayerDict", "wall1", new[] { "disp1", "floating1" })).GetProperty("routeDict");
            Assert.Equal("src-b", layers.GetProperty("disp1").GetString());
            Assert.Equal(NoSource, layers.GetProperty("floating1").GetString());
            Assert.Equal("src-b", Message(await client.InvokeAsync<JsonElement>("GetVideoWallPreviewLayerDict", "wall1", new[] { "disp1" })).GetProperty("routeDict").GetProperty("disp1").GetString());
            // Because seen keeps only the last value per join, these are the values left after the
            // layer take.
            Assert.Equal(2, seen[1]);
            Assert.Equal(0, seen[2]);

            // An unknown wall gets an error reply whose message names the missing key.
            var reply = await client.InvokeAsync<JsonElement>("SetVideoWallPreset", "nowhere", 1);
            Assert.Equal("VideoWalls does not contain nowhere", Message(reply, "Error").GetProperty("message").GetString());
        }
    }
}
