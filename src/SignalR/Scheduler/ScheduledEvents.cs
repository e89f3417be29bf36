/*
 * Persists cron-based scheduled events and keeps the shared Quartz scheduler in step with them, so
 * SignalR clients can add, remove, list and update events. Each event is stored as a JSON file
 * under /user/Schedule named by its Id. Its Quartz job is keyed by its Name in "group1", and its
 * trigger by Name plus "_Trigger". Add and update touch the scheduler first and write the file
 * only after that succeeds, so a rejected cron never leaves a file behind. Every call except add
 * turns an exception into an "Error" response carrying the message and stack trace.
 */
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Quartz;
using ElsaRen.Helpers;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElsaRen.SignalR.Scheduler
{
    public class ScheduledEvents : HubWithMetrics
    {
        private readonly Logger log = ProgramHelpers.Program.LogCreator.GenerateLogger("API-SCHEDULER");

        protected override string GetMetricLabel()
        {
            return "scheduler";
        }

        /// <summary>
        /// Builds the storage path from an id and refuses any id that could leave the schedule
        /// folder. An id of "abc" yields "/user/Schedule/abc.json", while "../abc" throws
        /// ArgumentException because of the separator check. A null id is treated as empty.
        /// </summary>
        private static string GetScheduleFilePath(string id)
        {
            var name = (id ?? string.Empty) + ".json";
            if (name.IndexOfAny(new[] { '/', '\\' }) >= 0
                || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || Path.GetFileName(name) != name)
            {
                throw new ArgumentException("Invalid schedule id", nameof(id));
            }
            return "/user/Schedule/" + name;
        }

        public CwsResponse AddScheduleEvent(ConfigFile.ScheduleObject obj)
        {
            // A missing Id gets a new GUID, so the event always has a file name. The caller's
            // object is changed in place, and the GUID is what gets serialized.
            if (string.IsNullOrEmpty(obj.Id))
            {
                obj.Id = Guid.NewGuid().ToString();
            }

            var filePath = GetScheduleFilePath(obj.Id);

            var job = Quartz.JobBuilder.Create<Program.Scheduling.ScheduleJob>()
                .WithIdentity(obj.Name ?? string.Empty, "group1")
                .UsingJobData("id", obj.Id)
                .Build();

            var trigger = Quartz.TriggerBuilder.Create()
                .WithIdentity(obj.Name + "_Trigger", "group1")
                .StartNow()
                .WithCronSchedule(obj.Cron)
                .Build();

            // An invalid cron expression throws while the trigger is being built, and a Name
            // already used in group1 throws here. This method has no catch, so either exception
            // reaches the caller before any file is written.
            ProgramHelpers.Program.Scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
            FileFunctions.WriteFile(filePath, JsonConvert.SerializeObject(obj));
            return new CwsResponse() {Status = "Success", Message = new List<dynamic>()};
        }

        public CwsResponse RemoveScheduleEvent(ConfigFile.ScheduleObject obj)
        {
            try
            {
                var filePath = GetScheduleFilePath(obj.Id);
                // This key must match the one built when adding, Name in group1, so removal relies
                // on the client sending the same Name as well as the Id.
                ProgramHelpers.Program.Scheduler.DeleteJob(new Quartz.JobKey(obj.Name ?? string.Empty, "group1"));
                FileFunctions.RemoveFile(filePath);
                return new CwsResponse() { Status = "Success", Message = new List<dynamic>() };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to Remove {Name} from Schedule", obj.Name);
                return new CwsResponse() { Status = "Error", Message = new List<dynamic>() { new { Error = e.Message }, new { Stack = e.StackTrace } } };
            }
        }

        public CwsResponse GetAllScheduleEvent()
        {
            try
            {
                // Each file's content, as returned by ReadFile, becomes one list entry. If the
                // folder does not exist this throws, and the catch reports it as "Error".
                var files = Directory.GetFiles("/user/Schedule/");
                var mess = files.Select(file => FileFunctions.ReadFile(file)).Cast<dynamic>().ToList();
                return new CwsResponse() { Status = "Success", Message = mess };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to get list of schedules");
                return new CwsResponse() { Status = "Error", Message = new List<dynamic>() { new { Error = e.Message }, new { Stack = e.StackTrace } } };
            }
        }

        public CwsResponse UpdateScheduleEvent(ConfigFile.ScheduleObject obj)
        {
            try
            {
                var filePath = GetScheduleFilePath(obj.Id);
                // Looks up the existing trigger by its Name-derived key, and a null result is
                // turned into an exception so the catch reports it. Only the cron can change here,
                // because the Name fixes both keys.
                var oldTrigger = ProgramHelpers.Program.Scheduler.GetTrigger(new Quartz.TriggerKey(obj.Name + "_Trigger", "group1")).Result
                                 ?? throw new InvalidOperationException($"No scheduled event is named {obj.Name}");

                var newTrigger = Quartz.TriggerBuilder.Create()
                    .WithIdentity(obj.Name + "_Trigger", "group1")
                    .StartNow()
                    .WithCronSchedule(obj.Cron)
                    .Build();
                ProgramHelpers.Program.Scheduler.RescheduleJob(oldTrigger.Key, newTrigger).GetAwaiter().GetResult();
                FileFunctions.WriteFile(filePath, JsonConvert.SerializeObject(obj));
                return new CwsResponse() { Status = "Success", Message = new List<dynamic>() };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to get update schedule event");
                return new CwsResponse() { Status = "Error", Message = new List<dynamic>() { new { Error = e.Message }, new { Stack = e.StackTrace } } };
            }
        }
    }
}
