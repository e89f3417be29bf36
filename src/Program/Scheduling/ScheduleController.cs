/*
 * Schedules cron-driven jobs on the shared Quartz scheduler and keeps one JSON file per schedule
 * under /user/Schedule, named by the schedule's Id. Jobs and triggers are keyed by Name in
 * "group1", with the trigger named Name plus "_Trigger", while files are keyed by Id, so both
 * values must stay the same for a schedule to be found again. Cron times are read in the
 * America/Los_Angeles zone. VisionaryPoll is a job that reads an "id" entry from its data map and
 * polls the display stored under that key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CrestronSink;
using Newtonsoft.Json;
using Quartz;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;
using Serilog.Core;
using static ElsaRen.Helpers.ProgramHelpers;

namespace ElsaRen.Program.Scheduling;

public static class ScheduleController
{
    private static Logger log { get; set; }

    static ScheduleController() { log = GenerateLogger.NewLogger("Program", SeqUrl, ProcessorId); }

    public static ScheduleObject AddScheduleEvent(ScheduleObject obj)
    {
        log.Information("Scheduler Received {@Obj}", obj);
        // A missing Id is filled with a new GUID, which also names the file and goes back to the
        // caller in the returned object.
        if (string.IsNullOrEmpty(obj.Id))
        {
            obj.Id = Guid.NewGuid().ToString();
        }

        // A null Name gives an empty job name, and the trigger name then becomes just "_Trigger".
        var job = JobBuilder.Create<ScheduleJob>().WithIdentity(obj.Name ?? "", "group1")
                            .UsingJobData("id", obj.Id).Build();
        var trigger = TriggerBuilder.Create().WithIdentity(obj.Name + "_Trigger", "group1")
                                    .StartNow().WithCronSchedule(
                                        obj.Cron, x =>
                                                  {
                                                      // If the host does not know this zone id,
                                                      // FindSystemTimeZoneById throws
                                                      // TimeZoneNotFoundException before anything is
                                                      // scheduled.
                                                      x.InTimeZone(TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles"));
                                                  }).Build();


        ProgramHelpers.Program.Scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
        // The file is written only after the job is scheduled, so a rejected cron expression or a
        // Name already taken leaves no file behind.
        FileFunctions.WriteFile($"/user/Schedule/{obj.Id}.json", JsonConvert.SerializeObject(obj));
        return obj;
    }

    public static void RemoveScheduleEvent(ScheduleObject obj)
    {
        // The file is removed first; the job key is rebuilt from Name, which must match the Name
        // used when the schedule was added.
        FileFunctions.RemoveFile($"/user/Schedule/{obj.Id}.json");
        ProgramHelpers.Program.Scheduler.DeleteJob(new JobKey(obj.Name ?? "", "group1"));
    }

    public static List<ScheduleObject> GetAllScheduleEvents()
    {
        // The directory is created first so GetFiles has a directory to read on a first run; every
        // file in it is parsed as a ScheduleObject.
        Directory.CreateDirectory("/user/Schedule");
        return Directory.GetFiles("/user/Schedule/").Select(
            file => { return JsonConvert.DeserializeObject<ScheduleObject>(FileFunctions.ReadFile(file)); }).ToList();
    }

    public static void UpdateScheduleEvent(ScheduleObject obj)
    {
        Directory.CreateDirectory("/user/Schedule");
        // The trigger is found by Name and not Id, so a schedule whose Name has changed is not
        // found and throws here before anything is altered.
        var trigger = ProgramHelpers.Program.Scheduler.GetTrigger(new TriggerKey(obj.Name + "_Trigger", "group1")).Result
                      ?? throw new InvalidOperationException($"No scheduled event is named {obj.Name}");
        var newTrigger = TriggerBuilder.Create().WithIdentity(obj.Name + "_Trigger", "group1").StartNow()
                                       .WithCronSchedule(
                                           obj.Cron, x =>
                                                     {
                                                         x.InTimeZone(
                                                             TimeZoneInfo.FindSystemTimeZoneById(
                                                                 "America/Los_Angeles"));
                                                     }).Build();
        // The new trigger replaces the old one under the same key, keeping the job and its "id"
        // data; the file is written once that is done.
        ProgramHelpers.Program.Scheduler.RescheduleJob(trigger.Key, newTrigger).GetAwaiter().GetResult();
        FileFunctions.WriteFile($"/user/Schedule/{obj.Id}.json", JsonConvert.SerializeObject(obj));
    }
}

public class VisionaryPoll : IJob
{
    public async Task Execute(IJobExecutionContext context)
    {
        var data = context.JobDetail.JobDataMap;
        var id = data.GetString("id");
        // Looks up the display by the "id" value stored with the job; the method awaits nothing,
        // so the poll runs synchronously.
        ProgramHelpers.Program.Displays[id].Poll();
    }
}
