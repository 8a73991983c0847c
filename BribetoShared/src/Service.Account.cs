/*
 * A response model that Newtonsoft.Json fills. It extends AccountModel with two string fields,
 * read from the JSON keys "action" and "detail", alongside the inherited account properties.
 */
using System;
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xamarin.Essentials;

namespace Bribeto.Shared
{
    // //////////////////////////////////////////////////////////////////////////
    //                          POST SIGNUP                                   
    // //////////////////////////////////////////////////////////////////////////
    [JsonObject]
    public class GetLoginResponseModel : AccountModel
    {
        [JsonProperty("action")]
        public String Action { get; set; }

        [JsonProperty("detail")]
        public String Detail { get; set; }
    }
}
