/*
 * FacilityDTO and LinkDTO carry server JSON. The FacilityModel constructor copies a DTO into a row
 * for the "Facilities" table, turning IsAdmin 1 into true and each link into a FacilityInfoItem
 * tagged with the facility Id. FacilityInfoItem rows live in the "if" table and are read back per
 * facility by GetLinksAsync. InfoMenu is the shared base for menu entries: stored fields,
 * HTML-decoded titles, an icon image chosen from the URL, and value equality. Setting Subscribed
 * raises PropertyChanged, and it also raises OnToggled when an earlier value is replaced by a
 * different one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite;

namespace Bribeto.Shared
{
    [JsonObject]
    public class FacilityDTO
    {
        [JsonProperty("sid")]
        public int Id { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("short_name")]
        public string Short_Name { get; set; }

        [JsonProperty("timestamp")]
        public int Timestamp { get; set; }

        [JsonProperty("zipcode")]
        public string ZipCode { get; set; }

        /// <summary>
        /// An integer flag. FacilityModel copies it as is, with no conversion to bool.
        /// </summary>
        [JsonProperty("subscr")]
        public int Subscribed { get; set; }

        [JsonProperty("is_admin")]
        public int IsAdmin { get; set; }

        /// <summary>
        /// Null when the server sends no links; the FacilityModel constructor then makes no links.
        /// </summary>
        [JsonProperty("links")]
        public List<LinkDTO> Links { get; set; }
    }

    public class LinkDTO
    {
        [JsonProperty("sid")]
        public int Sid { get; set; }
        [JsonProperty("sequence")]
        public int? Sequence { get; set; }
        [JsonProperty("title")]
        public string Title;
        [JsonProperty("subtitle")]
        public string Subtitle;
        [JsonProperty("url")]
        public string Url;
    }

    [Table("Facilities")]
    public class FacilityModel : BaseModel
    {
        /// <summary>
        /// Starts with an empty delegate, so the Subscribed setter can invoke it without a null
        /// check.
        /// </summary>
        public event EventHandler<EventArgs> OnToggled = delegate { };

        public const string TableName = "Facilities";
        /// <summary>
        /// Null until Subscribed is first assigned. Reading Subscribed before that throws
        /// InvalidOperationException from Nullable.Value.
        /// </summary>
        public int? _subscribed;

        public FacilityModel()
        {

        }

        public FacilityModel(FacilityDTO item)
        {
            this.Id = item.Id;
            this.Category = item.Category;
            this.Name = item.Name;
            this.Short_Name = item.Short_Name;
            this.Timestamp = item.Timestamp;
            this.ZipCode = item.ZipCode;
            // Only 1 maps to true. Any other value gives false.
            this.IsAdmin = (item.IsAdmin == 1);
            this.Subscribed = item.Subscribed;
            this.IsBusy = false;
            this._links = new List<FacilityInfoItem>();
            // When the DTO has no link list, an empty list is used, which leaves _links empty but
            // not null.
            foreach (LinkDTO link in item.Links ?? new List<LinkDTO>())
            {
                // Each link records this facility's Id as its FacilityId, which GetLinksAsync
                // later filters on.
                this._links.Add(new FacilityInfoItem(link, item.Id));
            }
        }

        [PrimaryKey]
        public long Id { get; set; }

        [MaxLength(50)]
        public string Category { get; set; }

        [MaxLength(50)]
        public string Name { get; set; }

        [MaxLength(50)]
        public string Short_Name { get; set; }

        public long Timestamp { get; set; }

        [MaxLength(50)]
        public string ZipCode { get; set; }

        public bool IsAdmin { get; set; }

        public int Subscribed
        {
            get
            {
                return this._subscribed.Value;
            }
            set
            {
                // The first assignment, from null, never raises OnToggled. A later one raises it
                // only when the value differs. PropertyChanged is raised on every set, even for an
                // equal value.
                if (this._subscribed != null && this._subscribed.Value != value)
                {
                    this._subscribed = value;
                    this.OnToggled(this, new EventArgs());
                }
                else
                {
                    this._subscribed = value;
                }
                OnPropertyChanged("Subscribed");
            }
        }

        protected List<FacilityInfoItem> _links;
        /// <summary>
        /// Not stored in the table. A model loaded through the parameterless constructor has a null
        /// _links and gets a fresh empty list on each read, so items added to that list are lost.
        /// Use GetLinksAsync for stored links.
        /// </summary>
        [Ignore]
        public List<FacilityInfoItem> Links
        {
            get
            {
                if (this._links != null)
                {
                    return this._links;
                }
                else
                {
                    return new List<FacilityInfoItem>();
                }
            }
        }

        public async Task<List<FacilityInfoItem>> GetLinksAsync(SQLiteAsyncConnection conn)
        {
            // Returns the "if" rows whose FacilityId equals this Id, with order clauses on
            // Sequence, Title and Subtitle.
            return await conn.Table<FacilityInfoItem>()
                .Where(i => i.FacilityId == this.Id)
                .OrderBy(i => i.Sequence)
                .OrderBy(i => i.Title)
                .OrderBy(i => i.Subtitle)
                .ToListAsync();
        }

        [Ignore]
        public string NameLine1
        {
            get
            {
                try
                {
                    // Look for colon
                    var idx = Name.Length > 4 ? Name.IndexOf(':', 4) : 0;
                    if (idx >= 4)
                        return Name.Substring(0, idx + 1);

                    // Otherwise look for pipe
                    idx = Name.Length > 3 ? Name.IndexOf('|', 3) : 0;
                    if (idx >= 3)
                        return Name.Substring(0, idx);

                    return Name;
                }
                catch (Exception)
                {
                    return Name;
                }
            }
        }

        [Ignore]
        public string NameLine2
        {
            get
            {
                try
                {
                    // Look for colon
                    var idx = Name.Length > 4 ? Name.IndexOf(':', 4) : 0;
                    // Continues the NameLine1 example: "Grade 5: Smith" gives " Smith" with its
                    // leading space kept, and "Art|Club" gives "Club". With no split, or a null
                    // Name, the result is "".
                    if (idx >= 4)
                        return Name.Substring(idx + 1);

                    // Otherwise look for pipe
                    idx = Name.Length > 3 ? Name.IndexOf('|', 3) : 0;
                    if (idx >= 3)
                        return Name.Substring(idx + 1);

                    return "";
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        [Ignore]
        /**
         * Used for sorting
         */
        public int Priority
        {
            get
            {
                // Leading whitespace is ignored and the match is case-sensitive: "School..." gives
                // 1, "Grade..." gives 2, and anything else gives 3. A null Category throws.
                var s = this.Category.TrimStart();
                if (s.StartsWith("School"))
                {
                    return 1;
                }
                else if (s.StartsWith("Grade"))
                {
                    return 2;
                }
                else
                {
                    return 3;
                }
            }
        }
        
        public bool NeedsRefreshOnSubscribe()
        {
            // Constant: subscribing never asks for a refresh.
            return false;
        }
    }


    public class StaffListItem : InfoMenu
    {
        public StaffListItem() { }
    }

    public class SchoolResourceItem : InfoMenu
    {
        public SchoolResourceItem() { }
    }

    /// <summary>
    /// The "if" table holds the links of every facility, told apart by FacilityId.
    /// </summary>
    [Table("if")]
    public class FacilityInfoItem : InfoMenu
    {
        public const string TableName = "if";
        /// <summary>
        /// Stands in for a link with no URL. ImageSource maps it to blank.png.
        /// </summary>
        public const string URL_NOTCONFIGURED = "data:text/plain,Nothing%20here.";

        public FacilityInfoItem () { }

        public FacilityInfoItem (LinkDTO link, int? facility_id)
        {
            this.Sid = link.Sid;
            this.Sequence = link.Sequence;
            this.Title = link.Title;
            this.Subtitle = link.Subtitle;
            if (link.Url == null)
            {
                this.Url = URL_NOTCONFIGURED;
            } else if (link.Url.StartsWith("//"))
            {
                // A URL beginning with "//" gets "https:" put in front of it.
                this.Url = "https:" + link.Url;
            }
            else
            {
                this.Url = link.Url;
            }
            this.FacilityId = facility_id;
        }
    }

    public abstract class InfoMenu : ICommandListItem, IEquatable<InfoMenu>
    {
        public InfoMenu () { }

        /// <summary>
        /// The primary key for the table of every InfoMenu subclass.
        /// </summary>
        [JsonProperty("sid")]
        [PrimaryKey]
        public long Sid { get; set; }

        public int? FacilityId { get; set; }

        [JsonProperty("sequence")]
        public int? Sequence { get; set; }
        [JsonProperty("url")]
        [MaxLength(100)]
        public string Url { get; set; }
        [JsonProperty("tag")]
        [MaxLength(30)]
        public string Tag { get; set; }
        [JsonProperty("title")]
        [MaxLength(50)]
        public string Title { get; set; }
        [JsonProperty("subtitle")]
        [MaxLength(50)]
        public string Subtitle { get; set; }

        [Ignore]
        public string TitleFixed
        {
            get
            {
                // Turns HTML entities into characters, so "&amp;" becomes "&".
                return System.Web.HttpUtility.HtmlDecode(this.Title);
            }
        }
        [Ignore]
        public string SubtitleFixed
        {
            get
            {
                return System.Web.HttpUtility.HtmlDecode(this.Subtitle);
            }
        }

        [Ignore]
        public string ImageSource
        {
            get
            {
                // Tests run in order and the first match wins. The specific prefixes come before
                // the general ones: "menu:staff" gives staff.png before "menu:" can give
                // information.png, and "/i/schools" gives classes.png before "/i" can.
                if (string.IsNullOrEmpty(Url) || Url == FacilityInfoItem.URL_NOTCONFIGURED)
                {
                    return "blank.png";
                }
                else if (Url.StartsWith("menu:staff"))
                {
                    return "staff.png";
                }
                else if (Url.StartsWith("/i/schools"))
                {
                    return "classes.png";
                }
                else if (Url.StartsWith("/i") || Url.StartsWith("menu:"))
                {
                    return "information.png";
                }
                else if (Url.StartsWith("/n") || Url.StartsWith("/h"))
                {
                    return "homework.png";
                }
                else if (Url.StartsWith("tel:"))
                {
                    return "phone.png";
                }
                else if (Url.StartsWith("sms:"))
                {
                    return "feedback.png";
                }
                else if (Url.Contains("/maps"))
                {
                    return "address.png";
                }
                else if (Url.Contains("/m/send/?email="))
                {
                    return "email.png";
                }
                else if (Url.StartsWith("mailto:"))
                {
                    return "email.png";
                }
                else if (Url.Contains("facebook.com") || Url.Contains("/pub/fbpage"))
                {
                    return "facebook.png";
                }
                else if (Url.Contains("twitter.com"))
                {
                    return "twitter.png";
                }
                else if (Url.Contains("instagram.com"))
                {
                    return "instagram.png";
                }
                else if (Url.Contains("moodle"))
                {
                    return "moodle.png";
                }
                else if (Url.Contains("classroom.google.com"))
                {
                    return "googleplus.png";
                }
                else
                {
                    return "document.png";
                }
     
            }
        }

        public bool Equals(InfoMenu item)
        {
            if(item == null)
            {
                return false;
            }
            else
            {
                // FacilityId is not compared, so identical links stored under two facilities count
                // as equal.
                if(this.Sid == item.Sid &&
                  this.Sequence == item.Sequence &&
                  this.Title == item.Title &&
                  this.Subtitle == item.Subtitle &&
                  this.Tag == item.Tag &&
                  this.Url == item.Url)
                {
                    return true;
                }

                return false;
            }
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as InfoMenu);
        }

        public override int GetHashCode()
        {
            // Hashing Sid alone agrees with Equals, since any two equal items share the same Sid.
            return this.Sid.GetHashCode();
        }
    }
}
