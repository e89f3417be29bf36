/*
 * Json.NET data class holding eight string settings, Button1 through Button8, each read from the
 * JSON key of the same name.
 */
using Newtonsoft.Json;

namespace ElsaRen.ConfigFile
{
	public class Hr310ButtonConfig
	{
        /// <summary>
        /// A button missing from the JSON leaves its property null, so readers must handle unset
        /// buttons.
        /// </summary>
        [JsonProperty("Button1")]
        public string Button1 { get; set; }

        [JsonProperty("Button2")]
        public string Button2 { get; set; }

        [JsonProperty("Button3")]
        public string Button3 { get; set; }

        [JsonProperty("Button4")]
        public string Button4 { get; set; }

        [JsonProperty("Button5")]
        public string Button5 { get; set; }

        [JsonProperty("Button6")]
        public string Button6 { get; set; }

        [JsonProperty("Button7")]
        public string Button7 { get; set; }

        [JsonProperty("Button8")]
        public string Button8 { get; set; }
    }
}
