/*
 * Holds one homework or note entry, stored in the UserEntries table and exchanged as JSON with the
 * server. Due and created times are kept as UTC clock readings. The Local properties convert them
 * to and from Config.TIME_ZONE with NodaTime and are left out of both storage and JSON.
 * DueDateColor and FmtDueDate compute display values. Equality compares Sid, due date, name,
 * comment and status, while the hash uses only Sid.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using NodaTime;

namespace Bribeto.Shared
{
    [JsonObject]
    [Table("UserEntries")]
    public class UserEntryModel : System.ComponentModel.INotifyPropertyChanged, IEquatable<UserEntryModel>
    {
        /// <summary>
        /// Both timestamps start at the current instant, read from the NodaTime clock and turned
        /// into a UTC DateTime.
        /// </summary>
        public UserEntryModel()
        {
            var nodatime_now = SystemClock.Instance.GetCurrentInstant();
            var now = nodatime_now.InUtc().ToDateTimeUtc();
            CreatedUtc = now;
            DueDateUtc = now;
        }

        [JsonProperty("sid")]
        [PrimaryKey]
        public long? Sid { get; set; }

        [JsonProperty("created")]
        public DateTime CreatedUtc { get; set; }

        /// <summary>
        /// The JSON "start" value goes straight into the private field, so the DueDateUtc setter's
        /// Kind handling does not apply to it.
        /// </summary>
        [JsonPropertyAttribute("start")]
        private DateTime dueDate;
        public DateTime DueDateUtc
        {
            get
            {
                return dueDate;
            }
            set
            {
                // Local values are converted to UTC; if that throws, the clock reading is kept
                // unchanged.
                if (value.Kind == DateTimeKind.Local) {
                    Console.WriteLine($"UserEntry.DueDate unexpected {value.Kind}");
                    try
                    {
                        dueDate = value.ToUniversalTime();
                    }
                    catch (Exception ex) {
                        Console.WriteLine("UserEntry.DueDate " + ex.Message);
                        dueDate = LocalDateTime.FromDateTime(value).InZoneStrictly(DateTimeZone.Utc).ToDateTimeUnspecified();
                    }
                }
                else {
                    // Utc and Unspecified inputs keep the same clock reading but come out with
                    // Kind Unspecified. For example, 14:00 UTC is stored as 14:00 Unspecified,
                    // which DueDateLocal still reads as UTC.
                    dueDate = LocalDateTime.FromDateTime(value).InZoneStrictly(DateTimeZone.Utc).ToDateTimeUnspecified();
                }
            }
        }

        [JsonIgnore]
        [Ignore]
        public DateTime DueDateLocal {
            // Utc and Unspecified field values are both read as UTC and shifted into
            // Config.TIME_ZONE. A Local value is returned unchanged, and any conversion failure
            // returns DateTime.MinValue.
            get
            {
                try
                {
                    if (dueDate.Kind == DateTimeKind.Utc)
                    {
                        var instant = NodaTime.Instant.FromDateTimeUtc(dueDate);
                        var zonedDateTime = instant.InZone(Config.TIME_ZONE);
                        return zonedDateTime.ToDateTimeUnspecified();
                    }
                    else if (dueDate.Kind == DateTimeKind.Unspecified)
                    {
                        var zonedDateTime = LocalDateTime.FromDateTime(dueDate).InZoneStrictly(DateTimeZone.Utc);
                        zonedDateTime = zonedDateTime.WithZone(Config.TIME_ZONE);
                        return zonedDateTime.ToDateTimeUnspecified();
                    }
                    else
                    {
                        Console.WriteLine($"UserEntry.DueDateLocal expected UTC; {dueDate.Kind}");
                        return dueDate;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"DueDateLocal: {ex}");
                    return new DateTime();
                }
            }
            set {
                // The value's clock reading is taken as a time in Config.TIME_ZONE. AtLeniently
                // moves a skipped time forward by the gap and maps an ambiguous time to the
                // earlier offset. The result is written to the field with Kind Utc, bypassing the
                // DueDateUtc setter.
                var zonedDt = Config.TIME_ZONE.AtLeniently(LocalDateTime.FromDateTime(value));
                dueDate = zonedDt.ToInstant().ToDateTimeUtc();
            }
        }

        [JsonIgnore]
        [Ignore]
        public DateTime CreatedDateLocal {
            get
            {
                try
                {
                    // Only Utc values are converted; unlike DueDateLocal, an Unspecified value is
                    // returned unchanged rather than treated as UTC.
                    if (CreatedUtc.Kind == DateTimeKind.Utc)
                    {
                        return NodaTime.Instant.FromDateTimeUtc(CreatedUtc).InZone(Config.TIME_ZONE).ToDateTimeUnspecified();
                    }
                    else
                    {
                        Console.WriteLine("UserEntry.CreatedDateLocal expected UTC");
                        return CreatedUtc;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"CreatedDateLocal: {ex}");
                    return new DateTime();
                }
            }
            set {
                // Uses the same lenient zone resolution as DueDateLocal, but assigns through the
                // CreatedUtc property.
                var zonedDt = Config.TIME_ZONE.AtLeniently(LocalDateTime.FromDateTime(value));
                CreatedUtc = zonedDt.ToInstant().ToDateTimeUtc();
            }
        }

        /// <summary>
        /// H: homework; N: note
        /// </summary>
        [JsonProperty("subcls")]
        [MaxLength(1)]
        public string subcls { get; set; }

        [JsonProperty("name")]
        [MaxLength(50)]
        public string Name { get; set; }

        [JsonProperty("facility_id")]
        public long? FacilityId { get; set; }

        [JsonProperty("facility__name")]
        [MaxLength(100)]
        public string FacilityName { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Statuses below STATUS_DELETED count as live in UserEntryManager, and STATUS_INCOMPLETE
        /// also selects the reminders header.
        /// </summary>
        public const int STATUS_INCOMPLETE = 0;
        public const int STATUS_DELETED = 2;

        [JsonProperty("status")]
        public int? Status { get; set; }

        [JsonIgnore]
        [Ignore]
        public Color DueDateColor
        {
            get
            {
                try
                {
                    // Only incomplete homework gets a color: red once the due time has passed,
                    // green before then. Notes and other statuses stay transparent.
                    if (IsHomework())
                    {
                        if (Status == STATUS_INCOMPLETE)
                        {
                            // DateTime comparison ignores Kind, so an Unspecified due value is
                            // compared as if it were UTC.
                            if (DueDateUtc < DateTime.UtcNow)
                                return Color.FromHex("ff3333"); // red
                            else
                                return Color.FromHex("33ff33"); // green
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"DueDateColor: {ex.Message}");
                }
                return Color.Transparent;
            }
        }

        public const string SUBCLS_HOMEWORK = "H";

        public bool IsHomework()
        {
            return subcls == SUBCLS_HOMEWORK;
        }

        public string FmtDueDate
        {
            get
            {
                var s = DueDateLocal.ToShortDateString();
                // Homework gets the "Due" label with spaces on both sides; other entries show only
                // the local short date, formatted in the current culture.
                if (IsHomework()) s = $" Due {s} ";
                return s;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            // Copying the handler first means an unsubscribe on another thread cannot make it null
            // between the check and the call.
            var changed = PropertyChanged;
            if (changed != null) {
                changed(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public bool Equals(UserEntryModel item)
        {
            if (item == null)
                return false;

            // Facility, subclass and created time are not compared.
            return Sid == item.Sid
                && dueDate == item.dueDate
                && Name == item.Name
                && Comment == item.Comment
                && Status == item.Status;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UserEntryModel);
        }

        public override int GetHashCode()
        {
            // Hashing only Sid stays consistent with Equals, since equal entries always share a
            // Sid.
            return Sid.GetHashCode();
        }
    }
}
