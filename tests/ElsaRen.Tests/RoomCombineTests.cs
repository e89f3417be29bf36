/*
 * Opens and reads walls and wall configs of combiner cmb1 through the roomcombine hub, with a
 * second client checking the broadcasts. It covers single walls, single and bulk configs, the
 * two-part sync, and clearing. A wall changed on the core object must also reach clients.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;
using static ElsaRen.Tests.TestSystem;

namespace ElsaRen.Tests
{
    public class RoomCombineTests
    {
        [Fact]
        public async Task WallsAndWallConfigsOfARoomCombiner()
        {
            var program = Build();
            var client = await Connect("/roomcombine");
            var other = await Connect("/roomcombine");

            // Both events carry three arguments, the third being the new wall state.
            var wallChanged = Next(other, "WallChanged", 3);
            var wallStatus = Next(other, "WallStatusChanged", 3);
            var reply = await client.InvokeAsync<JsonElement>("SetWall", "cmb1", 2, true);
            Assert.True(Message(reply).GetProperty("wallStatus").GetBoolean());
            Assert.True((await wallChanged)[2].GetBoolean());
            Assert.True((await wallStatus)[2].GetBoolean());
            Assert.True(Message(await client.InvokeAsync<JsonElement>("GetWallStatus", "cmb1", 2)).GetProperty("wallStatus").GetBoolean());

            var configChanged = Next(other, "WallConfigChanged", 3);
            await client.InvokeAsync<JsonElement>("SetWallConfig", "cmb1", 1, "AB");
            Assert.Equal("AB", (await configChanged)[2].GetString());
            Assert.Equal("AB", Message(await client.InvokeAsync<JsonElement>("GetWallConfig", "cmb1", 1)).GetProperty("wallConfigStatus").GetString());

            var allChanged = Next(other, "WallConfigAllChanged", 2);
            // The bulk change is broadcast as one map keyed by wall number, which arrives as a
            // string key such as "4".
            await client.InvokeAsync<JsonElement>("SetAllWallConfig", "cmb1", new Dictionary<int, string> { { 3, "C" }, { 4, "D" } });
            Assert.Equal("D", (await allChanged)[1].GetProperty("4").GetString());

            // The sync holds four wall entries in its first message and the config map in its
            // second.
            var sync = await client.InvokeAsync<JsonElement>("SyncStatus", "cmb1");
            Assert.Equal(4, Message(sync).GetProperty("wallStatus").EnumerateObject().Count());
            Assert.True(Message(sync).GetProperty("wallStatus").GetProperty("2").GetBoolean());
            Assert.Equal("C", Message(sync, index: 1).GetProperty("wallConfigStatus").GetProperty("3").GetString());

            // The clear reply reports the emptied config under the name wallStatus.
            Assert.Equal("", Message(await client.InvokeAsync<JsonElement>("ClearWallConfig", "cmb1", 1)).GetProperty("wallStatus").GetString());
            var cleared = Message(await client.InvokeAsync<JsonElement>("ClearAllWallConfig", "cmb1")).GetProperty("wallConfigStatus");
            Assert.Equal("", cleared.GetProperty("4").GetString());

            // A wall opened on the core reaches every client through the program's RoomCombiner.
            wallStatus = Next(client, "WallStatusChanged", 3);
            // The event's second argument carries the wall number as a string.
            program.GetRoomCombine("cmb1").RoomCombiner.SetWall(1, true);
            Assert.Equal("1", (await wallStatus)[1].GetString());

            // An unknown combiner id must answer with an error, not throw.
            Message(await client.InvokeAsync<JsonElement>("GetWallStatus", "nowhere", 1), "Error");
        }
    }
}
