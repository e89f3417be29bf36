/*
 * Json.NET data classes describing a zone: its audio controls and selectable audio sources, video
 * endpoints with display control and lift and screen relay settings, and lights and shades. A
 * VideoControl nests a DisplayControl holding command strings and a LiftControls whose four
 * movements each name a relay with pulse options. ZoneSourceConfig pairs a source Id with an input
 * number, and AudioZoneSourceConfig extends it with an optional stereo flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ElsaRen.ConfigFile
{
    public class ZoneConfig
    {
        [JsonProperty("AudioControls")]
        public List<AudioControl> AudioControls { get; set; }

        [JsonProperty("AvailableAudioSources")]
        public List<AudioZoneSourceConfig> AvailableAudioSources { get; set; }

        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Video")]
        public List<VideoControl> Video { get; set; }

        [JsonProperty("MainVolumeName")]
        public string MainVolumeName { get; set; }

        /// <summary>
        /// Lights and Shades share the LightsJson type.
        /// </summary>
        [JsonProperty("Lights")]
        public LightsJson Lights { get; set; }

        [JsonProperty("Shades")]
        public LightsJson Shades { get; set; }
    }

    public class AudioControl
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Output")]
        public int Output { get; set; }
    }

    public class VideoControl
    {
        [JsonProperty("DisplayControl")]
        public DisplayControl DisplayControl { get; set; }

        /// <summary>
        /// A list of strings that stays null when the "Follows" key is absent.
        /// </summary>
        [JsonProperty("Follows")]
        public List<string> Follows { get; set; }

        [JsonProperty("EndPointIp")]
        public string EndPointIp { get; set; }

        [JsonProperty("LiftControls")]
        public LiftControls LiftControls { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Username")]
        public string Username { get; set; }

        [JsonProperty("Password")]
        public string Password { get; set; }

        [JsonProperty("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Although the key is "AvailableSourceId", the value is a list of objects with Id and
        /// Input, not a list of ids.
        /// </summary>
        [JsonProperty("AvailableSourceId")]
        public List<ZoneSourceConfig> AvailableSources { get; set; }
    }

    public class DisplayControl
    {
        [JsonProperty("ControlCommands")]
        public ControlCommands ControlCommands { get; set; }

        /// <summary>
        /// ControlType is a free string rather than the ControlTypes enum, so its value is not
        /// checked during deserialization.
        /// </summary>
        [JsonProperty("ControlType")]
        public string ControlType { get; set; }

        [JsonProperty("IpId")]
        public string IpId { get; set; }

        [JsonProperty("Port")]
        public string Port { get; set; }

        [JsonProperty("IpAddress")]
        public string IpAddress { get; set; }
    }

    public class ControlCommands
    {
        [JsonProperty("InputHdmi1")]
        public string InputHdmi1 { get; set; }

        [JsonProperty("InputHdmi2")]
        public string InputHdmi2 { get; set; }

        [JsonProperty("InputHdmi3")]
        public string InputHdmi3 { get; set; }

        [JsonProperty("PowerOff")]
        public string PowerOff { get; set; }

        [JsonProperty("PowerOn")]
        public string PowerOn { get; set; }
    }

    public class LiftControls
    {
        /// <summary>
        /// HasLift and HasScreen are separate from the four relay configs, which stay null when
        /// their keys are absent.
        /// </summary>
        [JsonProperty("HasLift")]
        public bool HasLift { get; set; }

        [JsonProperty("HasScreen")]
        public bool HasScreen { get; set; }

        /// <summary>
        /// The JSON key "LiftUp" maps to LiftUpControls; the other three movements follow the same
        /// pattern, without the Controls suffix in JSON.
        /// </summary>
        [JsonProperty("LiftUp")]
        public DisplayRelayConfig LiftUpControls { get; set; }

        [JsonProperty("LiftDown")]
        public DisplayRelayConfig LiftDownControls { get; set; }

        [JsonProperty("ScreenUp")]
        public DisplayRelayConfig ScreenUpControls { get; set; }

        [JsonProperty("ScreenDown")]
        public DisplayRelayConfig ScreenDownControls { get; set; }
    }

    public class DisplayRelayConfig
    {
        [JsonProperty("RelayId")]
        public string RelayId { get; set; }

        /// <summary>
        /// PulseTime is a plain int and becomes 0 if its key is missing.
        /// </summary>
        [JsonProperty("Pulse")]
        public bool Pulse { get; set; }

        [JsonProperty("PulseTime")]
        public int PulseTime { get; set; }
    }

    public class ZoneSourceConfig
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Input")]
        public int Input { get; set; }
    }

    public class AudioZoneSourceConfig : ZoneSourceConfig
    {
        /// <summary>
        /// The key is lower-case "stereo"; because the type is bool?, the value stays null when the
        /// key is absent, so unset can be told apart from false.
        /// </summary>
        [JsonProperty("stereo")]
        public bool? Stereo { get; set; }
    }
}
