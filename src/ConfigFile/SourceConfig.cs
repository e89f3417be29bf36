/*
 * Json.NET data classes for audio and video sources: mixer input maps listing numbered inputs,
 * microphone settings, video wall endpoints with layered source assignments, and source records.
 * The JsonProperty attributes pin JSON keys. SourceConfig, SourceMainConfig and SourceRouteInfo
 * have none, so Json.NET uses their property names as keys. SourceMainConfig wraps a list of
 * SourceConfig entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ElsaRen.ConfigFile
{
    public class MixerInputMap
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Inputs")]
        public List<InputConfig> Inputs { get; set; }
    }

    public class InputConfig
    {
        [JsonProperty("Number")]
        public int Number { get; set; }

        /// <summary>
        /// Read from the JSON key "MicId", not "MicrophoneId".
        /// </summary>
        [JsonProperty("MicId")]
        public string MicrophoneId { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }

        /// <summary>
        /// The key "ZoneID" uses a capital D, unlike the property name; the attribute keeps that
        /// spelling when serializing, as does "SourceID" below.
        /// </summary>
        [JsonProperty("ZoneID")]
        public string ZoneId { get; set; }

        /// <summary>
        /// An int, so a missing "Output" key deserializes to 0.
        /// </summary>
        [JsonProperty("Output")]
        public int Output { get; set; }

        [JsonProperty("SourceID")]
        public string SourceId { get; set; }

        [JsonProperty("InputName")]
        public string InputName { get; set; }
    }

    public class MicConfig
    {
        [JsonProperty("MicId")]
        public string MicId { get; set; }

        [JsonProperty("PhantomPowerId")]
        public string PhantomPowerId { get; set; }

        [JsonProperty("LineLevelId")]
        public string LineLevelId { get; set; }
    }

    public class VideoWallConfig
    {
        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("IpAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("Port")]
        public string Port { get; set; }

        /// <summary>
        /// Each layer reuses ZoneSourceConfig, pairing a source Id with an input number.
        /// </summary>
        [JsonProperty("Layers")]
        public List<ZoneSourceConfig> Layers { get; set; }

        [JsonProperty("LineNumber")]
        public int LineNumber { get; set; }
    }

    public class SourceJson
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("IpAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("Port")]
        public string Port { get; set; }
    }

    public class SourceConfig
    {
        public string Id { get; set; }

        public string Processor { get; set; }

        public string Icon { get; set; }

        public string PreviewUrl { get; set; }

        public string Name { get; set; }

        public string Location { get; set; }

        public bool GlobalOnly { get; set; }
    }

    public class SourceMainConfig
    {
        public List<SourceConfig> Sources { get; set; }
    }

    public class SourceRouteInfo
    {
        public string MultiCastAddress { get; set; }

        public string IpAddress { get; set; }
    }
}
