/*
 * Wraps one display and its video endpoint. The constructor chooses the endpoint type from the
 * control settings. It also listens for stream-host changes, so CurrentSource follows what the
 * endpoint actually streams. SetRoute and DisplayOff pair display commands, sent over RS232 or
 * CEC, with the endpoint's stream route. The CEC key methods act only when the control type is
 * CEC. Poll, UpdateStatus and TriggerCommunicationError let a poller reach the endpoint and the
 * log.
 */
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharpPro;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;
using Serilog.Core;

namespace ElsaRen.Program.VideoComponents
{
    /// <summary>
    /// A display and the decoder in front of it: an NVX decoder when DisplayControl.IpId is set,
    /// else a Visionary decoder at EndPointIp. Display commands go by DisplayControl.ControlType.
    /// </summary>
    public class VideoComponents
    {
        private readonly IVideoControl endpoint;
        private readonly DisplayControl control;
        private readonly List<SourceJson> sources;
        private readonly Logger log;

        public VideoComponents(VideoControl config, List<SourceJson> sources, CrestronControlSystem cs,
            RenravioInterfaces.ILogger logCreator)
        {
            Id = config.Id;
            Name = config.Name;
            AvailableSources = config.AvailableSources ?? new List<ZoneSourceConfig>();
            // A missing DisplayControl is replaced by a new one, so later reads of control never
            // meet null.
            control = config.DisplayControl ?? new DisplayControl();
            this.sources = sources;
            log = logCreator.GenerateLogger("Display " + Id);

            endpoint = string.IsNullOrEmpty(control.IpId)
                ? new VisionaryVideoZone(config.EndPointIp, config.Username, config.Password, Id)
                : new NvxVideoZone(config.EndPointIp, config.Username, config.Password, control.IpId, cs);
            // A stream host is matched to a source by IP address in the full sources list, not
            // AvailableSources; an address no source has leaves CurrentSource unchanged.
            endpoint.StreamHostChanged += (sender, e) =>
                CurrentSource = sources.FirstOrDefault(s => s.IpAddress == e.SValue)?.Id ?? CurrentSource;
            endpoint.CommunicationError += (sender, e) =>
                log.Warning("Communication error on display {Id}: {Message} {State}", Id, e.SValue, e.DValue);
            // Serial is enabled once here, before Send uses it for RS232 commands.
            if (control.ControlType == "RS232")
            {
                endpoint.SerialEnable();
            }
        }

        public string Id { get; }
        public string Name { get; }
        public List<ZoneSourceConfig> AvailableSources { get; }
        public string CurrentSource { get; private set; } = ZoneControl.NoSource;

        /// <summary>
        /// A missing command set is replaced by a new one on every read; any command left null or
        /// empty is skipped by Send.
        /// </summary>
        private ControlCommands Commands => control.ControlCommands ?? new ControlCommands();

        /// <summary>
        /// The all-zero id turns the display off; a source the display does not offer answers false.
        /// </summary>
        public bool SetRoute(string sourceId)
        {
            if (sourceId == ZoneControl.NoSource)
            {
                return DisplayOff();
            }

            var source = AvailableSources.Find(s => s.Id == sourceId);
            if (source == null)
            {
                return false;
            }

            // The order is power on, then stream route, then input. Input 2 sends InputHdmi2, and
            // an Input outside 1 to 3 sends no input command. First throws when the id is offered
            // by the display but absent from the sources list.
            Send(Commands.PowerOn);
            endpoint.StreamSetRoute(sources.First(s => s.Id == sourceId).IpAddress);
            Send(source.Input switch
            {
                1 => Commands.InputHdmi1,
                2 => Commands.InputHdmi2,
                3 => Commands.InputHdmi3,
                _ => null
            });
            // Set from the requested id; a later stream-host change may overwrite it.
            CurrentSource = sourceId;
            return true;
        }

        public bool DisplayOff()
        {
            Send(Commands.PowerOff);
            endpoint.VideoOff();
            CurrentSource = ZoneControl.NoSource;
            return true;
        }

        public string GetRoute()
        {
            return CurrentSource;
        }

        // CEC user control: 0x44 pressed with the key (0x41 volume up, 0x42 down, 0x43 mute), 0x45 released.
        public bool DisplayVolumeUpTrigger(bool state)
        {
            return SendCecKey((char)0x41, state);
        }

        public bool DisplayVolumeDnTrigger(bool state)
        {
            return SendCecKey((char)0x42, state);
        }

        public bool DisplayVolumeMuteTrigger()
        {
            // Mute is a press followed by a release. The result is false only when the control
            // type is not CEC, and then the release is never attempted.
            return SendCecKey((char)0x43, true) && SendCecKey((char)0x43, false);
        }

        public void Poll()
        {
            endpoint.Poll();
        }

        public void UpdateStatus(string status)
        {
            endpoint.UpdateStatus(status);
        }

        public void TriggerCommunicationError()
        {
            log.Error("Display {Id} did not answer its poll", Id);
        }

        private bool SendCecKey(char key, bool pressed)
        {
            if (control.ControlType != "CEC")
            {
                return false;
            }

            // A press sends two characters, the pressed code then the key; a release sends only
            // the released code.
            endpoint.SendCecCommandRaw(pressed ? $"{(char)0x44}{key}" : $"{(char)0x45}");
            return true;
        }

        private void Send(string command)
        {
            // Null or empty commands are dropped, and any control type other than RS232 or CEC
            // sends nothing.
            if (string.IsNullOrEmpty(command)) return;
            if (control.ControlType == "RS232") endpoint.SerialSend(command);
            if (control.ControlType == "CEC") endpoint.SendCecCommandRaw(command);
        }
    }
}
