namespace ElsaRen.SignalR.Lights
{
    /// <summary>
    /// Clients listen here for light feedback, which the program broadcasts.
    /// </summary>
    public class LightsControl : HubWithMetrics
    {
        protected override string GetMetricLabel()
        {
            return "lights";
        }
    }
}
