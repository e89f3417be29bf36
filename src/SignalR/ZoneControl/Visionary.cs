/*
 * A SignalR hub receives status reports for displays and applies them to the program's display
 * objects. A report for an unknown DisplayId is dropped, and a failed or empty one triggers a
 * communication error. Otherwise the response text goes to UpdateStatus.
 */
using Microsoft.AspNetCore.SignalR;
using Prometheus;
using ElsaRen.Helpers;
using Serilog;
using Serilog.Core;

namespace ElsaRen.SignalR.ZoneControl;

public class Visionary : HubWithMetrics
{
    private readonly Logger log = CrestronSink.GenerateLogger.NewLogger("API-Visionary", ProgramHelpers.SeqUrl, ProgramHelpers.ProcessorId);

    protected override string GetMetricLabel()
    {
        return "Visionary";
    }
    
    public void UpdateVisionary(VisionaryInfo info)
    {
        this.log.Debug("Received new Update " + Newtonsoft.Json.JsonConvert.SerializeObject(info));
        if (!ProgramHelpers.Program.Displays.ContainsKey(info.DisplayId))
        {
            return;
        }

        var display = ProgramHelpers.Program.Displays[info.DisplayId];
        if (!info.Success || string.IsNullOrEmpty(info.Response))
        {
            display.TriggerCommunicationError();
            return;
        }

        display.UpdateStatus(info.Response);
    }
}
