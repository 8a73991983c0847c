/*
 * Models a sign-up reply: the new account's sid, if one is given, and an optional alert text.
 */
using Newtonsoft.Json;

namespace Bribeto.Shared
{
    [JsonObject]
    public class SignUpResponse
    {
        [JsonProperty("sid")]
        public long? Sid { get; set; }

        [JsonProperty("alert")]
        public string Alert { get; set; }
    }
}
