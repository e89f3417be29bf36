/*
 * Runs as a scheduled Quartz job that asks one audio component of one zone to refresh its status.
 * The job's data map names the zone ("zn_id"), the component kind ("type") and the component
 * ("id"); the job finds that component in the matching zone collection and calls its Poll method.
 * Nothing happens until the program reports its zones as configured.
 */
using System.Linq;
using System.Threading.Tasks;
using Quartz;
using ElsaRen.Helpers;

namespace ElsaRen.Program.Scheduling
{
    /// <summary>
    /// Job called by Quartz on a set schedule
    /// Polls for status of devices 
    /// </summary>
    public class QscComponentPollJob : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            // All three keys are read from the job detail, so each scheduled job targets one fixed
            // component.
            var dataMap = context.JobDetail.JobDataMap;

            // Get zone from scheduler 
            if (!ProgramHelpers.Program.ZonesConfigured) return;
            // The zone lookup and each component search below expect the id to match an existing
            // entry of that type.
            var zone = ProgramHelpers.Program.Zones[dataMap.GetString("zn_id")];

            // Begin Polling
            switch (dataMap.GetString("type"))
            {
                case "gain":
                    // Some kinds poll the matched object itself, others poll a wrapped member such
                    // as Mixer or Toggle.
                    zone.Gain.FirstOrDefault(x => x.Id == dataMap.GetString("id")).Poll();

                    break;
                case "mixer":
                    zone.Mixer.FirstOrDefault(x => x.Id == dataMap.GetString("id")).Mixer.Poll();

                    break;
                case "router":
                    // Routers are searched by their own Id among the collection's values, not by
                    // key.
                    zone.AudioRouter.Values.FirstOrDefault(x => x.Id == dataMap.GetString("id")).Poll();

                    break;
                case "roomcombiner":
                    zone.AudioCombiner.FirstOrDefault(x => x.Id == dataMap.GetString("id")).RoomCombiner.Poll();

                    break;
                case "toggle":
                    zone.Toggles.FirstOrDefault(x => x.Id == dataMap.GetString("id")).Toggle.Poll();

                    break;
                case "power":
                    // Phantom power entries are polled through their input component.
                    zone.PhantomPowers.FirstOrDefault(x => x.Id == dataMap.GetString("id")).InputComponent.Poll();

                    // Any other type value matches no case and the job ends without polling.
                    break;
            }
        }
    }
}
