/*
 * Defines the fixed option lists AccountModel uses to turn stored codes into selectable entries:
 * email notification levels, SMS notification levels and locales. Each list is built on first
 * access and cached in a static field, so all callers share the same entry objects. AccountModel's
 * setters select entries from these lists by Code.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Bribeto.Shared
{
    public class NotifyEmailObj
    {
        /// <summary>
        /// DEFAULT is a placeholder entry. Both DEFAULT and NO carry Id 0, so Code, not Id, tells
        /// the entries apart.
        /// </summary>
        public const string DEFAULT = "";
        public const string NO = "0";
        public const string YES = "1";

        protected static List<NotifyEmailObj> _all;
        public static List<NotifyEmailObj> All
        {
            get
            {
                if (_all == null)
                {
                    _all = new List<NotifyEmailObj>
                    {
                        new NotifyEmailObj { Code = DEFAULT, Label="- Email Options -", Id = 0 },
                        new NotifyEmailObj { Code = NO, Label="Email: No", Id = 0 },
                        new NotifyEmailObj { Code = YES, Label="Email: Yes", Id = 1 },
                        new NotifyEmailObj { Code = "5", Label="Email: Group/Personal/Urgent Only", Id = 2 },
                        new NotifyEmailObj { Code = "9", Label="Email: Urgent Only", Id = 3 },
                    };
                }

                return _all;
            }
        }

        public string Label { get; set; }
        public string Code { get; set; }
        public int Id { get; set; }
    }

    public class NotifyPhoneObj
    {
        /// <summary>
        /// Same codes and placeholder rule as NotifyEmailObj. DEFAULT and NO share Id 0 here too.
        /// </summary>
        public const string DEFAULT = "";
        public const string NO = "0";
        public const string YES = "1";

        protected static List<NotifyPhoneObj> _all;
        public static List<NotifyPhoneObj> All
        {
            get
            {
                if (_all == null)
                {
                    _all = new List<NotifyPhoneObj>
                    {
                        new NotifyPhoneObj { Code = DEFAULT, Label="- SMS Text Options -", Id = 0 },
                        new NotifyPhoneObj { Code = NO, Label="SMS: No", Id = 0 },
                        new NotifyPhoneObj { Code = YES, Label="SMS: Yes", Id = 1 },
                        new NotifyPhoneObj { Code = "5", Label="SMS: Group/Personal/Urgent Only", Id = 2 },
                        new NotifyPhoneObj { Code = "9", Label="SMS: Urgent Only", Id = 3 },
                    };
                }

                return _all;
            }
        }

        public string Label { get; set; }
        public string Code { get; set; }
        public int Id { get; set; }
    }

    public class LocaleObj
    {
        protected static List<LocaleObj> _all;
        public static List<LocaleObj> All
        {
            get
            {
                if (_all == null)
                {
                    _all = BuildConfigList("No Translation");
                }

                return _all;
            }
        }

        /// <summary>
        /// Builds a new list on each call. It starts with an empty-code default entry carrying the
        /// given label, then adds one entry per top-level key of Config.LOCALES_JSON_STR, using the
        /// key as the code and the last child token of the value, cast to string, as the label. All
        /// calls it with "No Translation".
        /// </summary>
        public static List<LocaleObj> BuildConfigList(string defaultLabel = "")
        {
            int lc = 0;
            var localeObjs = new List<LocaleObj> {
                    new LocaleObj { Code="", Label=defaultLabel, Id = lc++ }
            };
            // LOCALES_JSON_STR is "{}", which gives no entries, so only the default entry is returned.
            JObject json = JObject.Parse(Config.LOCALES_JSON_STR);
            foreach (KeyValuePair<string, JToken> ol in json)
            {
                // Post-increment numbers the entries in order: the default entry gets 0 and the
                // first key gets 1.
                localeObjs.Add(new LocaleObj { Code = ol.Key, Label = (string)ol.Value.Last, Id = lc++ });
            }
            return localeObjs;
        }
        public string Label { get; set; }
        public string Code { get; set; }
        public int Id { get; set; }
    }
}
