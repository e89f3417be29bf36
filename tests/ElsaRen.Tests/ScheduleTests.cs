/*
 * Integration tests over a program made by Build. They save schedule events through the /events
 * hub, wait for the scheduler to fire them, and check the files under /user/Schedule, the zone
 * volumes and the log. The first test also rebuilds the program to show that saved events are
 * scheduled again and every QSC control is polled. It also checks that refused adds, updates and
 * removes leave the files as they were, and its finally block deletes every file it may have
 * written. The second test checks that CrestronLogProvider keeps each logger's own name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ElsaRen.ConfigFile;
using ElsaRen.Program.AudioComponents;
using ElsaRen.Program.Scheduling;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Quartz.Logging;
using Xunit;
using static ElsaRen.Tests.TestSystem;

namespace ElsaRen.Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// The cron fires every second. The Dance action has no case in ScheduleJob, so it is
        /// logged and skipped while the Volume action still applies.
        /// </summary>
        private static ScheduleObject Event(string id, bool enabled, string zone, string volume) => new()
        {
            Id = id, Name = id, Enabled = enabled, Cron = "* * * * * ?",
            actions = new List<ActionsObject>
            {
                new() { Type = "Volume", parameters = new List<string> { zone, volume } },
                new() { Type = "Dance", parameters = new List<string>() }
            }
        };

        [Fact]
        public async Task SavedEventsFireAndSurviveARestart()
        {
            // Guid suffixes make the file names unique to this run, so files left by other runs
            // cannot satisfy the checks.
            var id = "volume-" + Guid.NewGuid();
            var off = "off-" + Guid.NewGuid();
            var badCron = "bad-cron-" + Guid.NewGuid();
            var twinId = "twin-" + Guid.NewGuid();
            try
            {
                var program = Build();
                var client = await Connect("/events");
                Status(await client.InvokeAsync<JsonElement>("AddScheduleEvent", Event(id, true, "zone2", "35")), "Success");
                // This event is saved but disabled, so ScheduleJob returns before setting zone1 to
                // 99; the zone1 check after the rebuild relies on this.
                Status(await client.InvokeAsync<JsonElement>("AddScheduleEvent", Event(off, false, "zone1", "99")), "Success");
                Assert.True(File.Exists($"/user/Schedule/{id}.json"));
                WaitFor(() => program.Zones["zone2"].GetVolumePercent() == 35);
                // The expected text has the action type and the id in quotes, as the logger
                // renders them.
                WaitFor(() => Log.Messages.Contains($"Unknown action \"Dance\" in schedule \"{id}\""));
                var saved = (await client.InvokeAsync<JsonElement>("GetAllScheduleEvent")).GetProperty("message");
                Assert.Contains(saved.EnumerateArray(), e => e.GetString().Contains(id));

                // An event whose Name is taken, or an update that names no scheduled event, is refused
                // and leaves the saved files as they were.
                var twin = Event(twinId, true, "zone1", "99");
                twin.Name = id;
                // A taken Name makes the hub throw instead of answering Error.
                await Assert.ThrowsAsync<HubException>(() => client.InvokeAsync<JsonElement>("AddScheduleEvent", twin));
                Assert.False(File.Exists($"/user/Schedule/{twinId}.json"));
                var renamed = Event(id, true, "zone2", "70");
                renamed.Name = "renamed-" + id;
                Status(await client.InvokeAsync<JsonElement>("UpdateScheduleEvent", renamed), "Error");
                Assert.DoesNotContain("renamed-", File.ReadAllText($"/user/Schedule/{id}.json"));
                var bad = Event(badCron, true, "zone1", "99");
                bad.Cron = "not a cron";
                Status(await client.InvokeAsync<JsonElement>("UpdateScheduleEvent", bad), "Error");
                Assert.False(File.Exists($"/user/Schedule/{badCron}.json"));

                // Built again, the program schedules the saved events once more, passing over one
                // whose cron it cannot schedule.
                File.WriteAllText($"/user/Schedule/{badCron}.json", JsonConvert.SerializeObject(bad));
                // The bad-cron file is written straight to disk, so the rebuilt program meets a
                // saved event it cannot schedule and must log it and carry on.
                program = Build();
                client = await Connect("/events");
                // Reaching 35 again shows the saved event was scheduled once more after the
                // rebuild.
                WaitFor(() => program.Zones["zone2"].GetVolumePercent() == 35);
                Assert.Contains($"Unable to schedule saved event \"{badCron}\"", Log.Messages);
                Status(await client.InvokeAsync<JsonElement>("UpdateScheduleEvent", Event(id, true, "zone2", "60")), "Success");
                WaitFor(() => program.Zones["zone2"].GetVolumePercent() == 60);
                // No scheduled, enabled event targets zone1, so its volume stays at 0.
                Assert.Equal(0, program.Zones["zone1"].GetVolumePercent());

                // Every QSC component of a zone is polled.
                var zone = program.Zones["zone1"];
                // The poll triggers start at once, so each component type in zone1 is polled
                // without waiting the full 30-second interval.
                WaitFor(() => zone.Gain.All(g => ((QscGain)g).Gain.PollCount > 0) &&
                              zone.AudioRouter.Values.All(r => ((QscRouter)r).Router.PollCount > 0) &&
                              zone.Mixer[0].Mixer.PollCount > 0 && zone.AudioCombiner[0].RoomCombiner.PollCount > 0 &&
                              zone.Toggles[0].Toggle.PollCount > 0 && zone.PhantomPowers[0].InputComponent.PollCount > 0);

                // An id with a parent-directory step must be refused by both update and remove,
                // and no file may appear one level above /user/Schedule.
                var outside = Event("../" + id, true, "zone2", "1");
                Status(await client.InvokeAsync<JsonElement>("UpdateScheduleEvent", outside), "Error");
                Status(await client.InvokeAsync<JsonElement>("RemoveScheduleEvent", outside), "Error");
                Assert.False(File.Exists($"/user/{id}.json"));

                Status(await client.InvokeAsync<JsonElement>("RemoveScheduleEvent", Event(id, true, "zone2", "60")), "Success");
                Assert.False(File.Exists($"/user/Schedule/{id}.json"));
                // After removal, the volume is set by hand to 10. Because the cron fires every
                // second, waiting 1.5 seconds would let a still-scheduled event reset it to 60.
                program.Zones["zone2"].SetVolumePercent(10, 0);
                Thread.Sleep(1500);
                Assert.Equal(10, program.Zones["zone2"].GetVolumePercent());
            }
            finally
            {
                File.Delete($"/user/Schedule/{id}.json");
                File.Delete($"/user/Schedule/{off}.json");
                File.Delete($"/user/Schedule/{badCron}.json");
                File.Delete($"/user/Schedule/{twinId}.json");
            }
        }

        [Fact]
        public void QuartzLoggersKeepTheirNames()
        {
            // A second logger is made before the first is used, so the check fails if that later
            // call changed the name the first logger writes.
            var provider = new CrestronLogProvider();
            var first = provider.GetLogger("quartz-first");
            provider.GetLogger("quartz-second");
            var output = new StringWriter();
            var console = Console.Out;
            // The console is restored in finally, so later tests get the real console back even if
            // the call throws.
            Console.SetOut(output);
            try
            {
                first(LogLevel.Info, () => "started", null);
            }
            finally
            {
                Console.SetOut(console);
            }

            // The expected line is the logger's name, a colon and a space, then the message.
            Assert.Contains("quartz-first: started", output.ToString());
        }
    }
}
