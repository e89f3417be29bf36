/*
 * JSON model for one schedule entry, read and written with Newtonsoft.Json under the keys named in
 * the attributes. Note that the preset flag uses the capitalised key "IsPreset" while the others
 * are camel case.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElsaRen.ConfigFile
{
    public class ScheduleObject
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("cron")]
        public string Cron { get; set; }

        [JsonProperty("areaId")]
        public string AreaId { get; set; }

        [JsonProperty("IsPreset")]
        public bool IsPreset { get; set; }

        /// <summary>
        /// With no JsonProperty attribute, actions and the ActionsObject members bind under their
        /// own property names.
        /// </summary>
        public List<ActionsObject> actions { get; set; }
    }

    public class ActionsObject
    {
        public string Type { get; set; }
        public List<string> parameters { get; set; }
    }
}
