/*
 * Turns button presses on an HR-310 handheld remote into source routing, volume and power commands
 * for one audio zone. The base class holds two SignalR hub connections, one for the channel ring
 * and one for source configuration, and each restarts itself after it closes. Connect starts both
 * hubs, subscribes to ring updates, and then loads the zone's ring id, the source list and the
 * channel list in that order, blocking on each call. The constructor puts each button's handler in
 * that button's UserObject, and a single state-change handler runs it. Channel buttons move
 * through Channels and route every video display in the zone to the chosen id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.DeviceSupport;
using Crestron.SimplSharpPro.Remotes;
using CrestronSink;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;
using ElsaRen.Program.VideoComponents;
using Serilog.Core;
using static ElsaRen.Helpers.ProgramHelpers;

namespace ElsaRen.Program.Handheld_Remotes;

public class HandHeldSignalRBase
{
    public HandHeldSignalRBase(IpAddressData mainIp)
    {
        MainIp = mainIp;
        // Both hubs use the host and port from mainIp and differ only in path; they are built here
        // but not started until Connect.
        Hub = new HubConnectionBuilder().WithUrl($"http://{MainIp.IpAddress}:{MainIp.Webport}/channelring").Build();
        SourcesHub = new HubConnectionBuilder().WithUrl($"http://{MainIp.IpAddress}:{MainIp.Webport}/sources").Build();
        SourcesHub.Closed += async (error) =>
                             {
                                 // Waits a whole number of seconds from 0 to 4 before restarting,
                                 // so instances that lose the server together do not all reconnect
                                 // at the same moment.
                                 await Task.Delay(new Random().Next(0, 5) * 1000);
                                 await SourcesHub.StartAsync();
                             };
        Hub.Closed += async (error) =>
                      { await Task.Delay(new Random().Next(0, 5) * 1000); await Hub.StartAsync(); };
    }

    internal ZoneControl AudioZone { get; set; }
    /// <summary>
    /// Holds the id of the source this remote last routed; when it is empty, the next ring update
    /// for this ring makes its first channel current.
    /// </summary>
    internal string CurrentSourceId { get; set; }
    /// <summary>
    /// Holds channel ids in ring order; each update for RingId replaces the whole list, and it
    /// stays null until the first one arrives.
    /// </summary>
    internal List<string> Channels { get; set; }
    private IpAddressData MainIp { get; }
    private string RingId { get; set; }
    protected HubConnection Hub { get; set; }
    protected HubConnection SourcesHub { get; set; }
    private SourceMainConfig SourceInfo { get; set; }

    public void Connect()
    {
        // Both hubs must be running before any invoke; WaitAll blocks the caller and rethrows a
        // failed start as an AggregateException.
        Task.WaitAll(Hub.StartAsync(), SourcesHub.StartAsync());
        // The handler is registered before the ring is read, but until RingId is set the id check
        // drops updates for any real ring.
        Hub.On<string, List<string>>("ChannelRingUpdated", ProcessChannelChanged);
        RingId = GetRingId().Result;
        SourceInfo = JsonConvert.DeserializeObject<SourceMainConfig>(GetSourceInfo().Result);
        // Sends the initial ring through the same handler an update takes, passing RingId as its
        // own id so the check passes.
        ProcessChannelChanged(RingId, GetChannelRing().Result);
    }

    public string GetSourceName(string sourceid)
    {
        if (sourceid == "00000000-0000-0000-0000-000000000000")
        {
            return "OFF";
        }

        // Reads from the list that Connect loads, so Connect must have run first.
        return SourceInfo.Sources.Find(x => x.Id == sourceid).Name;
    }

    private async Task<string> GetSourceInfo() { return await SourcesHub.InvokeAsync<string>("GetAllSourceConfigRaw"); }

    private async Task<string> GetRingId() { return await Hub.InvokeAsync<string>("GetStringRingIdFromArea", AudioZone.Id); }

    private async Task<string> GetNextPrevChannel(string method)
    {
        return await Hub.InvokeAsync<string>(method, RingId, CurrentSourceId);
    }

    private async Task<string> GetChannelIndex(string method, int index)
    {
        return await Hub.InvokeAsync<string>(method, RingId, index);
    }

    private async Task<List<string>> GetChannelRing() { return await Hub.InvokeAsync<List<string>>("GetChannelRingInfoList", RingId); }

    private void ProcessChannelChanged(string ringId, List<string> channels)
    {
        if (ringId != RingId)
        {
            return;
        }

        Channels = channels;
        // A current source is kept even if it is missing from the new list; an empty one takes the
        // first channel, or null from an empty list.
        if (string.IsNullOrEmpty(CurrentSourceId))
        {
            CurrentSourceId = channels.FirstOrDefault();
        }
    }
}

public class Hr310Controller : HandHeldSignalRBase
{
    private Logger log { get; set; }

    public Hr310Controller(string zoneid, string gatewayid, string rfid, Hr310ButtonConfig btns, IpAddressData mainIp) :
        base(mainIp)
    {
        log = GenerateLogger.NewLogger("Hr-310", SeqUrl, ProcessorId);
        // Returns null for an unknown gateway id.
        var gateway = ProgramHelpers.Program.Gateways.GetValueOrDefault(gatewayid);
        // On a missing gateway, the constructor returns before registering, so Remote stays null.
        if (gateway == null)
        {
            log.Error("Unable to register Hr310 remote " + gatewayid + " not found");

            return;
        }

        // Set to empty so that the first ring Connect loads makes its first channel current.
        CurrentSourceId = string.Empty;
        Id = rfid;

        AudioZone = ProgramHelpers.Program.Zones[zoneid];
        CustomButtonConfigs = btns;

        // Parses rfid as hexadecimal, so "1A" gives 26; Convert throws on text that is not hex or
        // on a value above FFFF.
        Remote = new Hr310(Convert.ToUInt16(rfid, 16), gateway);
        Remote.ButtonStateChange += RemoteOnButtonStateChange;
        Remote.OnlineStatusChange += RemoteOnOnlineStatusChange;

        // A failed registration is only logged; the button actions are still attached and Connect
        // still runs.
        if (Remote.Register() != eDeviceRegistrationUnRegistrationResponse.Success)
        {
            log.Error($"Unable to register remote {rfid}, to gateway {gatewayid} {Remote.RegistrationFailureReason}");
        }

        // CustomN passes N, a one-based position in Channels.
        Remote.ChannelUp.UserObject = new Action(ChannelUp);
        Remote.ChannelDown.UserObject = new Action(ChannelDown);
        Remote.VolumeUp.UserObject = new Action(VolUp);
        Remote.VolumeDown.UserObject = new Action(VolDn);
        Remote.Mute.UserObject = new Action(VolMute);
        Remote.Power.UserObject = new Action(PowerOff);
        Remote.Custom1.UserObject = new Action(() => { CustomButton(1); });
        Remote.Custom2.UserObject = new Action(() => { CustomButton(2); });
        Remote.Custom3.UserObject = new Action(() => { CustomButton(3); });
        Remote.Custom4.UserObject = new Action(() => { CustomButton(4); });
        Remote.Custom5.UserObject = new Action(() => { CustomButton(5); });
        Remote.Custom6.UserObject = new Action(() => { CustomButton(6); });
        Remote.Custom7.UserObject = new Action(() => { CustomButton(7); });
        Remote.Custom8.UserObject = new Action(() => { CustomButton(8); });

        // Connects once AudioZone is set: the ring is looked up by the zone's id.
        Connect();
    }

    public string Id { get; set; }
    private Hr310 Remote { get; set; }
    private Hr310ButtonConfig CustomButtonConfigs { get; set; }

    /// <summary>
    /// Remote is null when the gateway was not found, which is why the call is null-conditional;
    /// both hubs always exist because the base constructor builds them.
    /// </summary>
    public void Dispose()
    {
        Remote?.UnRegister();
        // Disposed, the hubs stay closed: their Closed handlers can no longer start them again.
        Task.WaitAll(Hub.DisposeAsync().AsTask(), SourcesHub.DisposeAsync().AsTask());
    }

    private void RemoteOnButtonStateChange(GenericBase device, ButtonEventArgs args)
    {
        // NewButtonState is not checked, so the action runs on every state change the event
        // reports.
        if (args.Button.UserObject != null)
        {
            // A UserObject that is not an Action gives null from as and is skipped without a log
            // entry.
            var action = args.Button.UserObject as Action;
            action?.Invoke();
            return;
        }

        log.Error($"No action configured for button {args.Button.Name}");
    }

    private void CustomButton(int index)
    {
        // Custom1 takes Channels[0]; a ring with fewer than index entries throws
        // ArgumentOutOfRangeException.
        var channelId = Channels[index - 1];
        CurrentSourceId = channelId;
        // Every display is routed, whether or not one before it offers the source.
        AudioZone.VideoDisplays.ForEach(components => components.SetRoute(channelId));
    }

    private void RemoteOnOnlineStatusChange(GenericBase currentdevice, OnlineOfflineEventArgs args) { }

    private void ChannelUp()
    {
        // IndexOf gives -1 when the current source is missing, so this routes to the first
        // channel; from the last channel the ring wraps to the first.
        var nxtId = Channels[(Channels.IndexOf(CurrentSourceId) + 1) % Channels.Count];
        CurrentSourceId = nxtId;
        AudioZone.VideoDisplays.ForEach(components => components.SetRoute(nxtId));
    }

    private void ChannelDown()
    {
        // From the first channel, or when the source is missing, the ring wraps to the last.
        var index = Channels.IndexOf(CurrentSourceId);
        // With three channels, index 2 gives 1, while index 0 or -1 gives 2, the last channel.
        var prevId = Channels[(index > 0 ? index : Channels.Count) - 1];
        CurrentSourceId = prevId;
        AudioZone.VideoDisplays.ForEach(components => components.SetRoute(prevId));
    }

    /// <summary>
    /// Volume moves in steps of 3 percent; nothing here clamps it, so any limit at 0 or 100 is left
    /// to SetVolumePercent.
    /// </summary>
    private void VolUp() { AudioZone.SetVolumePercent(AudioZone.GetVolumePercent() + 3, 10); }
    private void VolDn() { AudioZone.SetVolumePercent(AudioZone.GetVolumePercent() - 3, 10); }
    private void VolMute() { AudioZone.SetMuteToggleState(); }

    private void PowerOff()
    {
        // CurrentSourceId is kept, so ChannelUp after power off moves on from the last source.
        AudioZone.SetARoute(0, false);
        AudioZone.VideoDisplays.ForEach(x => x.DisplayOff());
    }
}
