/*
 * Checks shades over the bridge and lights over the lights EISC. Shade levels are set through the
 * shades hub and seen as feedback on bridge objects that play the processor's side; the
 * processor's joins are then raised back to make the hub's load and preset events. Lights do the
 * same with strings on EISC lines, each of the form type, index and value.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using bridge_common;
using ElsaRen.Program.Enums;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;
using static ElsaRen.Tests.TestSystem;

namespace ElsaRen.Tests
{
    public class ShadesLightsTests
    {
        [Fact]
        public async Task ShadeAndLightLevelsAndTheirFeedback()
        {
            var program = Build();
            var shades = await Connect("/shades");
            var lights = await Connect("/lights");
            // Bridge objects 7 and 8 are zone1's shade area and shade load lines from the config.
            var area = Bridge.GetOrCreateBridgeObject("shades", 7, "shade processor", BridgeObjectSide.Client);
            var load = Bridge.GetOrCreateBridgeObject("shades", 8, "shade processor", BridgeObjectSide.Client);
            var areaLevel = new List<ushort>();
            var loadLevel = new List<ushort>();
            area.OnFeedbackChange += data => areaLevel.Add(data.UShortValue);
            load.OnFeedbackChange += data => loadLevel.Add(data.UShortValue);

            Status(await shades.InvokeAsync<JsonElement>("SetAreaPercent", "zone1", 50), "Success");
            Status(await shades.InvokeAsync<JsonElement>("SetAreaLevel", "zone1", 1000), "Success");
            // 50 percent of 65535 is 32767.5 and gives 32768; a raw level such as 1000 passes
            // unchanged.
            Assert.Equal(new ushort[] { 32768, 1000 }, areaLevel);
            Status(await shades.InvokeAsync<JsonElement>("SetLoadPercent", "shade-load1", 100), "Success");
            Status(await shades.InvokeAsync<JsonElement>("SetLoadValue", "shade-load1", 300), "Success");
            Assert.Equal(new ushort[] { 65535, 300 }, loadLevel);

            var changed = Next(shades, "LoadChanged", 1);
            // Analog join 0 carries the load level; digital joins 1 and 2 below raise LoadOn and
            // LoadOff.
            load.SendJoin(0, (ushort)1234);
            Assert.Equal("shade-load1", (await changed)[0].GetString());
            Assert.Equal(1234, Message(await shades.InvokeAsync<JsonElement>("GetAreaLoads", "zone1")).GetProperty("shade-load1").GetInt32());
            Assert.Equal(1234, Message(await shades.InvokeAsync<JsonElement>("GetLoadValue", "shade-load1")).GetInt32());
            var on = Next(shades, "LoadOn", 1);
            load.SendJoin(1, true);
            Assert.Equal("shade-load1", (await on)[0].GetString());
            var offEvent = Next(shades, "LoadOff", 1);
            load.SendJoin(2, true);
            Assert.Equal("shade-load1", (await offEvent)[0].GetString());
            area.SendJoin(13, true);
            var preset = Next(shades, "LightPresetChanged", 3);
            // The preset event's second argument is 4 here, the number of the area join that was
            // raised.
            area.SendJoin(4, true);
            Assert.Equal(4, (await preset)[1].GetInt32());

            var reply = await shades.InvokeAsync<JsonElement>("SetAreaPercent", "nowhere", 10);
            // Unknown ids must answer with an error status; an unknown shade also gives the
            // message "Shade not found".
            Assert.Equal("Shade not found", Message(reply, "Error").GetProperty("error").GetString());
            Status(await shades.InvokeAsync<JsonElement>("GetLoadValue", "nowhere"), "Error");

            // Lights talk over the lights EISC: area line 5, load line 6.
            var eisc = program.GetEisc(EiscTypes.Lights);
            program.Lights["zone1"].SetAreaLevelPercent(50);
            Assert.Equal("A:0:32768", eisc.StringInput[5].StringValue);
            var lightPreset = Next(lights, "LightPresetChanged", 3);
            // "D:3:1" on the area line sets preset 3.
            eisc.ReceiveString(5, "D:3:1");
            Assert.Equal(3, (await lightPreset)[1].GetInt32());
            changed = Next(lights, "LoadChanged", 1);
            // On the load line, "A:0:500" sets the actual level to 500, and "D:1:1" and "D:2:1"
            // raise LoadOn and LoadOff, like shade joins 1 and 2.
            eisc.ReceiveString(6, "A:0:500");
            Assert.Equal("light-load1", (await changed)[0].GetString());
            Assert.Equal(500, program.Lights["zone1"].GetLoadLevelActual("light-load1"));
            on = Next(lights, "LoadOn", 1);
            eisc.ReceiveString(6, "D:1:1");
            Assert.Equal("light-load1", (await on)[0].GetString());
            offEvent = Next(lights, "LoadOff", 1);
            eisc.ReceiveString(6, "D:2:1");
            Assert.Equal("light-load1", (await offEvent)[0].GetString());
        }
    }
}
