/*
 * Data classes that Newtonsoft.Json fills from configuration JSON; they hold no logic of their
 * own. ConfigFileJson is one root: areas hold child areas (Area2), and each child holds zones that
 * list lights, shades and mixers. ProgramJson is a second root that wraps a Program grouping IP
 * settings, zones, sources and device lists. IpAddressesJson is a third root that lists addressed
 * devices. A key missing from the JSON leaves its property null, so readers must check lists
 * before using them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElsaRen.ConfigFile
{
    /// <summary>
    /// Has no members, so any keys inside a zone's audio object are discarded. Only whether the
    /// object was present (non-null) or absent (null) survives.
    /// </summary>
    public class Audio
    {
    }

    public class Video
    {
    }

    /// <summary>
    /// Same shape as Load2. Lights and shades keep separate types, but both bind the same id/name
    /// pairs.
    /// </summary>
    public class Load
    {
        public string id { get; set; }

        public string name { get; set; }
    }

    public class Lights
    {
        public List<Load> loads { get; set; }

        public List<string> presets { get; set; }
    }

    public class Load2
    {
        public string id { get; set; }

        public string name { get; set; }
    }

    public class Shades
    {
        public List<Load2> loads { get; set; }

        public List<string> presets { get; set; }
    }

    public class Mixer
    {
        public string id { get; set; }

        public string name { get; set; }
    }

    public class Zone
    {
        public Audio audio { get; set; }

        public string id { get; set; }

        public Lights lights { get; set; }

        public List<Mixer> mixers { get; set; }

        public string name { get; set; }

        public Shades shades { get; set; }

        public Video video { get; set; }
    }

    /// <summary>
    /// Second level of the area tree. Unlike Area, it carries parentId and zones and has no nested
    /// areas list, so nesting stops at this level.
    /// </summary>
    public class Area2
    {
        public bool allowAdjacent { get; set; }

        public string floorPlan { get; set; }

        public string id { get; set; }

        public string name { get; set; }

        public string pageType { get; set; }

        public string parentId { get; set; }

        public List<Zone> zones { get; set; }
    }

    /// <summary>
    /// Top level of the area tree. Its children come from the areas list, and it holds no zones of
    /// its own.
    /// </summary>
    public class Area
    {
        public bool allowAdjacent { get; set; }

        public List<Area2> areas { get; set; }

        public string floorPlan { get; set; }

        public string id { get; set; }

        public string name { get; set; }

        public string pageType { get; set; }
    }

    public class ConfigFileJson
    {
        public List<Area> areas { get; set; }
    }

    public class IpAddressData
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public IpAddressesType Type { get; set; }

        public string IpAddress { get; set; }

        public int Webport { get; set; }
    }

    public class IpAddressesJson
    {
        public List<IpAddressData> IpAddresses { get; set; }
    }

    public class LightsJson
    {
        /// <summary>
        /// A JSON number outside 0 to 65535 cannot convert to ushort and makes deserialization
        /// fail.
        /// </summary>
        [JsonProperty("Line")]
        public ushort Line { get; set; }

        [JsonProperty("Loads")]
        public List<LoadConfigJson> Loads { get; set; }
    }

    public class LoadConfigJson
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Line")]
        public ushort Line { get; set; }
    }

    public class ProgramJson
    {
        /// <summary>
        /// The JSON value must parse as a Guid, or deserialization fails.
        /// </summary>
        [JsonProperty("Id")]
        public System.Guid Id { get; set; }

        [JsonProperty("Program")]
        public Program Program { get; set; }
    }

    public class Program
    {
        [JsonProperty("Audio")]
        public IpSettings Audio { get; set; }

        [JsonProperty("Light")]
        public IpSettings Light { get; set; }

        [JsonProperty("Shade")]
        public IpSettings Shade { get; set; }

        [JsonProperty("Zones")]
        public List<ZoneConfig> Zones { get; set; }

        [JsonProperty("Sources")]
        public List<SourceJson> Sources { get; set; }

        /// <summary>
        /// Several JSON keys differ from their property names: "CI3" fills CardChassis, "Video"
        /// fills FloatingDisplays and "Hr310" fills Hr310S. Renaming a property keeps the binding,
        /// but editing an attribute string changes the key that is expected.
        /// </summary>
        [JsonProperty("CI3")]
        public List<ChassisSettings> CardChassis { get; set; }

        [JsonProperty("Video")]
        public List<VideoControl> FloatingDisplays { get; set; }

        [JsonProperty("RoomCombines")]
        public List<RoomCombineJson> RoomCombine { get; set; }

        [JsonProperty("Gateways")]
        public List<GatewayInfo> Gateways { get; set; }

        [JsonProperty("Hr310")]
        public List<Hr310Info> Hr310S { get; set; }

        [JsonProperty("MixerInputMap")]
        public List<MixerInputMap> MixerInputMaps { get; set; }

        [JsonProperty("Microphones")]
        public List<MicConfig> Microphones { get; set; }

        [JsonProperty("VideoWalls")]
        public List<VideoWallConfig> VideoWalls { get; set; }
    }

    public class RoomCombineJson
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }
    }

    public class GatewayInfo
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("IpAddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// The key "IPid" binds to IpId, and the value stays a string with no numeric parsing.
        /// </summary>
        [JsonProperty("IPid")]
        public string IpId { get; set; }

        [JsonProperty("Username")]
        public string Username { get; set; }

        [JsonProperty("Password")]
        public string Password { get; set; }
    }

    public class Hr310Info
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("GatewayId")]
        public string GatewayId { get; set; }

        [JsonProperty("RfId")]
        public string RfId { get; set; }

        [JsonProperty("ZoneId")]
        public string ZoneId { get; set; }

        /// <summary>
        /// When there is no exact match, Json.NET matches this key case-insensitively, so both
        /// "BUttonConfig" and "ButtonConfig" bind here.
        /// </summary>
        [JsonProperty("BUttonConfig")]
        public Hr310ButtonConfig ButtonConfig { get; set; }
    }
}
