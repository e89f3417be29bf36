/*
 * Json.NET data classes describing a chassis tree: a chassis holds cards by slot, each card holds
 * numbered relays, and a separate record holds an IP endpoint. Each JsonProperty attribute ties a
 * property to its JSON key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ElsaRen.ConfigFile
{
    public class ChassisSettings
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        /// <summary>
        /// The JSON key is "Ipid" while the property is IpId; the attribute keeps that key spelling
        /// when serializing.
        /// </summary>
        [JsonProperty("Ipid")]
        public string IpId { get; set; }

        [JsonProperty("Cards")]
        public List<CardSettings> Cards { get; set; }
    }

    public class CardSettings
    {
        [JsonProperty("Slot")]
        public int Slot { get; set; }

        [JsonProperty("Relays")]
        public List<RelaySettings> Relays { get; set; }
    }

    public class RelaySettings
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Number")]
        public int Number { get; set; }
    }

    public class IpSettings
    {
        [JsonProperty("IpAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("Port")]
        public string Port { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }
    }
}
