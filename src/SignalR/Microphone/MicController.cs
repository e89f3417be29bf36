/*
 * A SignalR hub whose metric label is "mics"; it adds no hub methods of its own.
 */
namespace ElsaRen.SignalR.Microphone
{
    public class MicController : HubWithMetrics
    {
        protected override string GetMetricLabel()
        {
            return "mics";
        }
    }
}
