/*
 * Holds the id and alert text that the JSON save response carries.
 */
using Newtonsoft.Json;


namespace Bribeto.Shared
{
    [JsonObject]
    public class UserEntryResponse
    {
        [JsonProperty("id")]
        public long? Sid { get; set; }
		[JsonProperty("alert")]
		public string Alert { get; set; }
    }
}
