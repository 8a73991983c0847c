/*
 * Holds one calendar activity that is read from JSON and stored as a row of the SQLite
 * "Activities" table, keyed by Sid. Date and Start24 stay as text, and the computed properties
 * parse them with NodaTime patterns into local times and display strings. Every computed property
 * is left out of both the JSON and the table. When Cal_Mode equals BLOCK_SCHEDULE, the list
 * display changes: the facility name is blank and the text takes Config.COLOR_ACTIVE. Parse
 * failures are written to the console and replaced with fallback values, so these getters do not
 * throw.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using NodaTime.Text;
using NodaTime;

namespace Bribeto.Shared
{
    [JsonObject]
    [Table("Activities")]
    public class ActivityModel
    {
        [JsonProperty("sid")]
        [PrimaryKey]
        public long Sid { get; set; }
        /// <summary>
        /// Ten characters is exactly the "yyyy-MM-dd" part that dtPattern expects in front of the
        /// "|".
        /// </summary>
        [JsonProperty("date")]
        [MaxLength(10)]
        public string Date { get; set; }
        /// <summary>
        /// Five characters fit "HH:mm". A null or empty value means there is no start time:
        /// ListText then shows only Name, and DateAsLocalTimeObj uses midnight.
        /// </summary>
        [JsonProperty("start24")]
        [MaxLength(5)]
        public string Start24 { get; set; }
        [JsonProperty("end")]
        [MaxLength(5)]
        public string End { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("fname")]
        public string FacilityName { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// Nullable. A null value compares unequal to BLOCK_SCHEDULE, so such an activity is shown
        /// like any non-block entry.
        /// </summary>
        [JsonProperty("cal_mode")]
        public int? Cal_Mode { get; set; }
        [JsonProperty("sched_type")]
        public string SchedType { get; set; }
        // Formats
        protected static readonly LocalDateTimePattern dtPattern = LocalDateTimePattern.CreateWithInvariantCulture("yyyy-MM-dd|HH:mm");
        /// <summary>
        /// Parses a bare time of day. NodaTime takes the date part from the pattern's template
        /// value, so StartTimeLocalAmPm uses only the time.
        /// </summary>
        protected static readonly LocalDateTimePattern tPattern = LocalDateTimePattern.CreateWithInvariantCulture("HH:mm");

        /// <summary>
        /// Removes anything between "&lt;" and the nearest "&gt;", so "&lt;b&gt;Art&lt;/b&gt; club"
        /// becomes "Art club"; a null source gives an empty string.
        /// </summary>
        public static string StripHtmlTags(string source)
        {
            return _htmlRegex.Replace(source ?? "", string.Empty);
        }

        /// <summary>
        /// The lazy ".*?" ends each match at the nearest "&gt;", so text between two tags is kept.
        /// Because "." does not match a newline, a tag that spans lines is not removed.
        /// </summary>
        private static Regex _htmlRegex = new Regex("<.*?>", RegexOptions.Compiled);
        
        // Properties
        [Ignore]
        [JsonIgnore]
        public string DescriptionPlainText => StripHtmlTags(Description);

        // Properties
        [Ignore]
        [JsonIgnore]
        public string ListFacilityName
        {
            get
            {
                // Block-schedule entries show an empty facility name in lists.
                if (Cal_Mode == BLOCK_SCHEDULE) return "";
                return FacilityName;
            }
        }

        [Ignore]
        [JsonIgnore]
        public string ListText
        {
            get
            {
                // For example, Start24 "13:05" and Name "Art" give "1:05 PM: Art" under a US
                // culture, since the time part comes from StartTimeLocalAmPm.
                if (String.IsNullOrEmpty(Start24))
                    return Name;
                else
                    return String.Format("{0}: {1}", StartTimeLocalAmPm, Name);
            }
        }

        [Ignore]
        [JsonIgnore]
        public string StartTimeLocalAmPm
        {
            get
            {
                try
                {
                    if (!String.IsNullOrEmpty(Start24))
                    {
                        var strFormat = "{0:t}";
                        var dt = tPattern.Parse(Start24).Value;
                        // "{0:t}" is the current culture's short time format, so the output
                        // follows the device settings and not a fixed 12-hour form.
                        return String.Format(strFormat, dt.ToDateTimeUnspecified());
                    }
                    else
                    {
                        return "";
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("StartTimeLocalAmPm: {0}", ex);
                    // Any parse failure gives "?" in place of the time.
                    return "?";
                }
            }
        }
        [Ignore]
        [JsonIgnore]
        public string DateHeader
        {
            // If Date or Start24 cannot be parsed, this formats the default DateTime from
            // DateAsLocalTimeObj.
            get { return String.Format(Config.LONG_DATE_FORMAT, DateAsLocalTimeObj); }
        }

        [Ignore]
        [JsonIgnore]
        public DateTime DateAsLocalTimeObj
        {
            get
            {
                try
                {
                    LocalDateTime dt;
                    if (String.IsNullOrEmpty(Start24))
                    {
                        // With no start time, the date is joined to "|00:00" so the same combined
                        // pattern can parse it as midnight.
                        dt = dtPattern.Parse( Date + "|00:00").Value;
                    } else
                    {
                        dt = dtPattern.Parse(Date + "|" + Start24).Value;
                    }
                    // Only the Kind is set to Local. No time-zone conversion is applied to the
                    // parsed wall-clock value.
                    return DateTime.SpecifyKind(dt.ToDateTimeUnspecified(), DateTimeKind.Local);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("DateAsLocalTimeObj: {0}", ex);
                    // The default DateTime is the failure value that callers receive.
                    return new DateTime();
                }
            }
        }

        [Ignore]
        [JsonIgnore]
        public Color SeparatorColor
        {
            get { return Config.COLOR_BASE; }
        }

        [Ignore]
        [JsonIgnore]
        public Color ListTextColor
        {
            get
            {
                if (Cal_Mode == BLOCK_SCHEDULE)
                {
                    return Config.COLOR_ACTIVE;
                }
                else
                {
                    return Color.Black;
                }
            }
        }

        [Ignore]
        [JsonIgnore]
        public bool IsClickable {
            get
            {
                // Clickable only when there is a description that differs from the name, or a
                // location; a null Description or Location counts as empty.
                return (!String.IsNullOrEmpty(Description) && Description != Name) || !String.IsNullOrEmpty(Location);
            }
        }
        [Ignore]
        [JsonIgnore]
        public Color DisclosureColor
        {
            get
            {
                if (IsClickable)
                {
                    // Darker gray marks a row that can be opened (see IsClickable). Lighter gray
                    // marks one that cannot.
                    return Color.FromHex("A9A9A9");
                }
                else
                {
                    return Color.FromHex("E8E8E8");
                }
            }
        }

        public const int BLOCK_SCHEDULE = 1;

    }

}
