/*
 * Drives mixer mix1 through the mixers hub from one client while a second client waits for the
 * broadcasts. It sets gains, mutes and patch info, reads them back one at a time, by dictionary
 * and in the full status, and routes a source through the mixer input map. Unknown mixers and map
 * ids must answer with an error.
 */
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;
using static ElsaRen.Tests.TestSystem;

namespace ElsaRen.Tests
{
    public class MixerTests
    {
        [Fact]
        public async Task MixerGainsMutesMapsPatchInfoAndSourceSelect()
        {
            var program = Build();
            var client = await Connect("/mixers");
            var other = await Connect("/mixers");

            // Waiting on the second client proves the change is broadcast and not only answered;
            // the fourth argument is the new percent.
            var changed = Next(other, "MixerInputGainChanged", 4);
            await client.InvokeAsync<JsonElement>("SetMixerGainInputPercent", "mix1", 1, 50, 0);
            Assert.Equal(50, (await changed)[3].GetInt32());
            await client.InvokeAsync<JsonElement>("SetMixerGainOutputDb", "mix1", 2, -10, 0);
            await client.InvokeAsync<JsonElement>("SetMixerCrosspointGainDb", "mix1", 3, 4, -70, 0);
            await client.InvokeAsync<JsonElement>("SetMixerInputMute", "mix1", 2, true);
            changed = Next(other, "MixerOutputMuteChanges", 3);
            await client.InvokeAsync<JsonElement>("SetMixerOutputMute", "mix1", 1, true);
            Assert.True((await changed)[2].GetBoolean());

            // The three gain pairs checked here fit one linear scale, 0 percent at -100 dB and 100
            // percent at +20 dB: 50 percent gives -100 + 0.5 × 120 = -40 dB, -10 dB gives 90 / 120
            // = 75 percent, and -70 dB gives 30 / 120 = 25 percent.
            var input = Message(await client.InvokeAsync<JsonElement>("GetMixerInputGain", "mix1", 1));
            Assert.Equal(50, input.GetProperty("percentInput").GetInt32());
            Assert.Equal(-40, input.GetProperty("dbInput").GetDouble());
            Assert.Equal(75, Message(await client.InvokeAsync<JsonElement>("GetMixerOutputGain", "mix1", 2)).GetProperty("percentOutput").GetInt32());
            Assert.Equal(25, Message(await client.InvokeAsync<JsonElement>("GetMixerCrosspointGain", "mix1", 3, 4)).GetProperty("percentCrosspoint").GetInt32());
            // Dictionary lookups take "mixer:channel" keys and answer with one entry per key.
            Assert.True(Message((await client.InvokeAsync<JsonElement>("GetMixerInputMuteDict", new[] { "mix1:2" })).GetProperty("mix1:2")).GetProperty("muteInput").GetBoolean());
            Assert.True(Message(await client.InvokeAsync<JsonElement>("GetMixerOutputMute", "mix1", 1)).GetProperty("muteOutput").GetBoolean());
            Assert.Equal(50, Message((await client.InvokeAsync<JsonElement>("GetMixerInputGainDict", new[] { "mix1:1" })).GetProperty("mix1:1")).GetProperty("percentInput").GetInt32());

            // The status comes as several messages: index 3 holds the input mutes, 4 the output
            // gains and 6 the crosspoints. Their arrays are zero-based, so [1] is channel 2 and
            // "input 3"[3] is output 4, set to -70 above.
            var status = await client.InvokeAsync<JsonElement>("GetMixerStatus", "mix1");
            Assert.Equal(4, Message(status).GetProperty("maxInputs").GetInt32());
            Assert.True(Message(status, index: 3).GetProperty("inputMutes")[1].GetBoolean());
            Assert.Equal(-10, Message(status, index: 4).GetProperty("outputGains")[1].GetDouble());
            Assert.Equal(-70, Message(status, index: 6).GetProperty("crosspointGain").GetProperty("input 3")[3].GetDouble());

            var map = Message(await client.InvokeAsync<JsonElement>("GetMixerMap", "mix1"));
            // Comes from the config's MixerInputMap, where input 1 serves zone2.
            Assert.Equal("zone2", map.GetProperty("inMap")[0].GetProperty("zoneID").GetString());
            Message((await client.InvokeAsync<JsonElement>("GetMixerMapDict", new[] { "nowhere" })).GetProperty("nowhere"), "Error");

            // Patch info is broadcast to the other client and also kept for GetPatchInfo.
            var patch = Next(other, "NewPatchInfo", 1);
            await client.InvokeAsync("WritePatchInfo", "input 1: podium");
            Assert.Equal("input 1: podium", (await patch)[0].GetString());
            Assert.Equal("input 1: podium", await client.InvokeAsync<string>("GetPatchInfo"));

            // Input 1 of the map serves zone2: its first router takes the source.
            var reply = await client.InvokeAsync<JsonElement>("SourceSelect", "mix1", 1, "src-c");
            Assert.Equal("src-c", Message(reply).GetProperty("sourceSelected").GetString());
            // In zone2, src-c is audio input 4, so router r3 reports route 4.
            Assert.Equal(4, program.Zones["zone2"].AudioRouter["r3"].GetRoute());

            Message(await client.InvokeAsync<JsonElement>("GetMixerStatus", "nowhere"), "Error");
        }
    }
}
