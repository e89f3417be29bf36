/*
 * Report payload for UpdateVisionary: DisplayId picks the display, and Success and Response decide
 * what it receives.
 */
namespace ElsaRen.SignalR.ZoneControl;

public class VisionaryInfo
{
    public string SubIp { get; set; }
    public string SubPort { get; set; }
    public string DisplayId { get; set; }
    public string VisionaryIp { get; set; }
    public bool Success { get; set; }
    public string Response { get; set; }
}
