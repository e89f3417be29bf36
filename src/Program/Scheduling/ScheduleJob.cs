/*
 * Quartz job that replays one saved schedule event. It reads the event's JSON file, named by the
 * job's "id" data entry. If the event is disabled it stops; otherwise it applies each action in
 * saved order to the program's zones, displays, lights or shades. Every action takes its target id
 * from parameters[0] and, where needed, its value from parameters[1]. An unknown action type is
 * logged as a warning and skipped, so the actions after it still run.
 */
using System.Threading.Tasks;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;
using Newtonsoft.Json;
using Quartz;

namespace ElsaRen.Program.Scheduling
{
    /// <summary>
    /// Runs a saved schedule event, /user/Schedule/{id}.json: when it is enabled, its actions in
    /// order.
    /// </summary>
    public class ScheduleJob : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            var program = ProgramHelpers.Program;
            // The file is read again every time the job fires, so changes saved to the event apply
            // at its next run without rescheduling.
            var id = context.JobDetail.JobDataMap.GetString("id");
            var schedule = JsonConvert.DeserializeObject<ScheduleObject>(FileFunctions.ReadFile($"/user/Schedule/{id}.json"));
            if (!schedule.Enabled) return Task.CompletedTask;

            foreach (var action in schedule.actions)
            {
                var p = action.parameters;
                switch (action.Type)
                {
                    case "Volume":
                        program.Zones[p[0]].SetVolumePercent(int.Parse(p[1]), 0);
                        break;
                    case "Mute":
                        program.Zones[p[0]].SetMuteState(bool.Parse(p[1]));
                        break;
                    case "AudioRoute":
                        // The source is found in the zone's own AvailableSources by id, so its
                        // Input and Stereo flag come from the zone config, and a stereo source
                        // reaches every router of the zone.
                        var source = program.Zones[p[0]].AvailableSources.Find(s => s.Id == p[1]);
                        program.Zones[p[0]].SetARoute(source.Input, source.Stereo);
                        break;
                    case "VideoRoute":
                        program.Displays[p[0]].SetRoute(p[1]);
                        break;
                    case "DisplayOff":
                        program.Displays[p[0]].DisplayOff();
                        break;
                    case "AreaPreset":
                        // An area id may name a light, a shade or both. Each one found gets the
                        // preset, and an id that names neither is passed over without a log line.
                        if (program.Lights.TryGetValue(p[0], out var light)) light.SetAreaPreset(int.Parse(p[1]));
                        if (program.LightsAndShades.TryGetValue(p[0], out var shade)) shade.SetAreaPreset(int.Parse(p[1]));
                        break;
                    default:
                        program.LogCreator.GenerateLogger("ScheduleJob").Warning("Unknown action {Type} in schedule {Id}", action.Type, id);
                        break;
                }
            }

            return Task.CompletedTask;
        }
    }
}
