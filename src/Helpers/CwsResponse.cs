/*
 * Reply shape serialized with lowercase "status" and "message" keys. Message holds untyped
 * objects, so its entries can be any JSON values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElsaRen.Helpers
{
    public class CwsResponse
    {
        public const string SuccessString = "Success";
        public const string ErrorString = "Error";

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("message")]
        public List<object> Message { get; set; }
    }
}
