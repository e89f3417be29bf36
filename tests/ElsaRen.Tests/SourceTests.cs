/*
 * Reads source names and controllability through the sourceinfo hub, then sets and reads digital,
 * analog and serial joins of src-a through the sourcecontrol hub. The test plays the device side
 * of src-a's bridge object to see what is sent and to send values back. Unknown sources, and
 * sources with no connection, must answer with an error.
 */
using System.Text.Json;
using System.Threading.Tasks;
using bridge_common;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;
using static ElsaRen.Tests.TestSystem;

namespace ElsaRen.Tests
{
    public class SourceTests
    {
        [Fact]
        public async Task SourceInfoAndJoinsOnTheBridge()
        {
            Build();
            var info = await Connect("/sourceinfo");
            var control = await Connect("/sourcecontrol");
            // Object 31 is src-a's Port in the config.
            var cableBox = Bridge.GetOrCreateBridgeObject("sources", 31, "cable box", BridgeObjectSide.Client);
            FeedbackChangeData received = null;
            cableBox.OnFeedbackChange += data => received = data;

            // The name comes from the SourceList, nested twice under "info".
            Assert.Equal("Cable", Message(await info.InvokeAsync<JsonElement>("GetSourceInfo", "src-a")).GetProperty("info").GetProperty("info").GetProperty("name").GetString());
            Assert.Contains("Radio", await info.InvokeAsync<string>("GetSourceInfoRaw", "src-c"));
            // The raw call answers an empty string for an unknown id, while the structured call
            // gives an error status.
            Assert.Equal("", await info.InvokeAsync<string>("GetSourceInfoRaw", "nowhere"));
            Status(await info.InvokeAsync<JsonElement>("GetSourceInfo", "nowhere"), "Error");
            Assert.True(Message(await info.InvokeAsync<JsonElement>("CheckSourceControlable", "src-a")).GetProperty("controllable").GetBoolean());
            var controllable = await info.InvokeAsync<JsonElement>("checkSourceControlableDict", new[] { "src-c", "nowhere" });
            // src-c has a name but no Sources entry, so it is not controllable; an unknown id also
            // gives false instead of an error.
            Assert.False(Message(controllable.GetProperty("src-c")).GetProperty("controllable").GetBoolean());
            Assert.False(Message(controllable.GetProperty("nowhere")).GetProperty("controllable").GetBoolean());

            Status(await control.InvokeAsync<JsonElement>("SetDigitalValue", "src-a", 5, true), "Success");
            // Each set reaches the device side as the same join type, number and value.
            Assert.True(received.JoinType == JoinType.Digital && received.JoinNumber == 5 && received.BoolValue);
            await control.InvokeAsync<JsonElement>("SetAnalogValue", "src-a", 6, (ushort)300);
            Assert.True(received.JoinType == JoinType.Analog && received.JoinNumber == 6 && received.UShortValue == 300);
            await control.InvokeAsync<JsonElement>("SetSerialValue", "src-a", 7, "menu");
            Assert.True(received.JoinType == JoinType.Serial && received.JoinNumber == 7 && received.StringValue == "menu");

            cableBox.SendJoin(5, true);
            cableBox.SendJoin(6, (ushort)42);
            cableBox.SendJoin(7, "playing");
            Assert.True(Message(await control.InvokeAsync<JsonElement>("GetDigitalValue", "src-a", 5)).GetProperty("value").GetBoolean());
            Assert.Equal(42, Message(await control.InvokeAsync<JsonElement>("GetAnalogValue", "src-a", 6)).GetProperty("value").GetInt32());
            Assert.Equal("playing", Message(await control.InvokeAsync<JsonElement>("GetSerialValue", "src-a", 7)).GetProperty("value").GetString());
            // The sync answers in three messages, digital under "value", analog under "analogData"
            // and serial under "serialData", each keyed by join number.
            var sync = await control.InvokeAsync<JsonElement>("SourceSync", "src-a");
            Assert.True(Message(sync).GetProperty("value").GetProperty("5").GetBoolean());
            Assert.Equal(42, Message(sync, index: 1).GetProperty("analogData").GetProperty("6").GetInt32());
            Assert.Equal("playing", Message(sync, index: 2).GetProperty("serialData").GetProperty("7").GetString());

            Status(await control.InvokeAsync<JsonElement>("GetDigitalValue", "nowhere", 5), "Error");
            // src-c has no bridge object, so setting a join on it must fail.
            Status(await control.InvokeAsync<JsonElement>("SetDigitalValue", "src-c", 5, true), "Error");
        }
    }
}
