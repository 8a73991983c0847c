/*
 * Models the server's reply to app registration. It inherits every account field, so one
 * deserialization fills the account data, and adds a list of timestamp and id pairs, a list of
 * ids, an optional alert with a button label and URL, and a headline with a link.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using SQLite;

namespace Bribeto.Shared
{
    /// <summary>
    /// One entry of the "finfo" list, pairing an integer timestamp with an integer id read from the
    /// "sid" key.
    /// </summary>
    public class FInfo
    {
        [JsonProperty("ts")]
        public int Timestamp { get; set; }

        [JsonProperty("sid")]
        public int Id { get; set; }
    }

    [JsonObject]
    public class AppRegisterResponseModel : AccountModel
    {
        [JsonProperty("finfo")]
        public List<FInfo> FInfo { get; set; }

        [JsonProperty("flist_rm")]
        public List<long> FList_Rm { get; set; }

        [JsonProperty("alert"), MaxLength(1024)]
        public string Alert { get; set; }

        [JsonProperty("btn_lbl"), MaxLength(24)]
        public string ButtonLabel { get; set; }

        [JsonProperty("btn_url"), MaxLength(128)]
        public string ButtonUrl { get; set; }

        /// <summary>
        /// Only Headline and HeadlineUrl raise change events through the inherited
        /// NotifyPropertyChanged. The other added fields are plain properties.
        /// </summary>
        [JsonProperty("headline"), MaxLength(128)]
        public string Headline
        {
            get { return headline; }
            set
            {
                if (headline != value)
                {
                    headline = value;
                    NotifyPropertyChanged("Headline");
                }
            }
        }

        [JsonProperty("headline_url"), MaxLength(256)]
        public string HeadlineUrl
        {
            get { return headlineUrl; }
            set
            {
                if (headlineUrl != value)
                {
                    headlineUrl = value;
                    NotifyPropertyChanged("HeadlineUrl");
                }
            }
        }
        private string headline;
        private string headlineUrl;
    }
}
