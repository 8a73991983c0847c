/*
 * Holds the user's account in one object. The object is stored in a local SQLite table, exchanged
 * as JSON and bound to Xamarin.Forms views through property change events. Coded settings (email
 * and SMS notification, locale and the custom category) are kept as selected option objects, and
 * string properties translate to and from their codes. Reset, which the constructor runs, puts
 * every field back to its signed-out default. The copy methods pull values from another object and
 * write Email last, so the events its setter raises see the other fields already in place.
 */
using Newtonsoft.Json;
using System.Linq;
using System;
using System.ComponentModel;
using System.Reflection;
using SQLite;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Bribeto.Shared
{
    /// <summary>
    /// Properties marked Ignore stay out of the "Account" table, and those marked JsonIgnore stay
    /// out of JSON.
    /// </summary>
    [Table("Account"), JsonObject]
    public class AccountModel : INotifyPropertyChanged
    {
        private string email;
        [JsonProperty("email"), MaxLength(Config.USER_EMAIL_MAX_LENGTH)]
        public string Email
        {
            get { return email; }
            set
            {
                // The equality check means that assigning the current value again raises no
                // events.
                if (email != value)
                {
                    email = value;
                    // Email also raises events for IsSignedIn, IsStaff, HasCustom1 and FullName so
                    // that bound views re-read those values. Reset and both copy methods set Email
                    // last, so this burst of events comes after the rest of the account is in
                    // place.
                    NotifyPropertyChanged("Email");
                    NotifyPropertyChanged("IsSignedIn");
                    NotifyPropertyChanged("IsStaff");
                    NotifyPropertyChanged("HasCustom1");
                    NotifyPropertyChanged("FullName");
                }
            }
        }

        private string firstName;
        [JsonProperty("first_name"), MaxLength(Config.USER_FIRSTNAME_MAX_LENGTH)]
        public string FirstName
        {
            get { return firstName; }
            set
            {
                if (firstName != value)
                {
                    firstName = value;
                    NotifyPropertyChanged("FirstName");
                    // FullName is built from the names, so it must be re-announced whenever either
                    // name changes.
                    NotifyPropertyChanged("FullName");
                }
            }
        }

        private string lastName;
        [JsonProperty("last_name"), MaxLength(Config.USER_LASTNAME_MAX_LENGTH)]
        public string LastName
        {
            get { return lastName; }
            set
            {
                if (lastName != value)
                {
                    lastName = value;
                    NotifyPropertyChanged("LastName");
                    NotifyPropertyChanged("FullName");
                }
            }
        }

        /// <summary>
        /// Nullable, with null meaning no value. IsSignedInAndNotStaff treats null the same as
        /// false.
        /// </summary>
        private bool? isStaff;
        [JsonProperty("is_staff")]
        public bool? IsStaff
        {
            get { return isStaff; }
            set
            {
                if (isStaff != value)
                {
                    isStaff = value;
                    NotifyPropertyChanged("IsStaff");
                }
            }
        }

        private string phone;
        [JsonProperty("phone"), MaxLength(Config.USER_PHONE_MAX_LENGTH)]
        public string Phone
        {
            get { return phone; }
            set
            {
                if (phone != value)
                {
                    phone = value;
                    NotifyPropertyChanged("Phone");
                }
            }
        }

        /// <summary>
        /// Serialized as the code of the selected NotifyPhoneObj. The setter selects the first
        /// entry in NotifyPhoneObj.All with that code and raises an event for NotifyPhoneObj only.
        /// An unknown code leaves the selection unchanged. On a fresh instance NotifyPhoneObj is
        /// null, so setting "0" compares null with "0", scans the list and selects the "SMS: No"
        /// entry.
        /// </summary>
        [JsonProperty("notify_phone")]
        public string NotifyPhone
        {
            get
            {
                return NotifyPhoneObj?.Code;
            }
            set
            {
                if (NotifyPhoneObj?.Code != value)
                {
                    // NotifyPhoneObj.All here is the static list on the NotifyPhoneObj type, not a
                    // member of the property of the same name.
                    foreach (var c in NotifyPhoneObj.All)
                    {
                        if (c.Code == value)
                        {
                            NotifyPhoneObj = c;
                            NotifyPropertyChanged("NotifyPhoneObj");
                            break;
                        }
                    }
                }
            }
        }

        [Ignore, JsonIgnore]
        public NotifyPhoneObj NotifyPhoneObj { get; set; }

        /// <summary>
        /// Works like NotifyPhone: it is serialized as a code, the setter selects a matching entry
        /// from NotifyEmailObj.All, and an unmatched code changes nothing.
        /// </summary>
        [JsonProperty("notify_email")]
        public string NotifyEmail
        {
            get
            {
                return NotifyEmailObj?.Code;
            }
            set
            {
                if (NotifyEmailObj?.Code != value)
                {
                    foreach (var c in NotifyEmailObj.All)
                    {
                        if (c.Code == value)
                        {
                            NotifyEmailObj = c;
                            NotifyPropertyChanged("NotifyEmailObj");
                            break;
                        }
                    }
                }
            }
        }

        [Ignore, JsonIgnore]
        public NotifyEmailObj NotifyEmailObj { get; set; }

        /// <summary>
        /// Nullable like IsStaff. Reset sets it to true.
        /// </summary>
        private bool? homeworkSound;
        [JsonProperty("hw_sound")]
        public bool? HomeworkSound
        {
            get { return homeworkSound; }
            set
            {
                if (homeworkSound != value)
                {
                    homeworkSound = value;
                    NotifyPropertyChanged("HomeworkSound");
                }
            }
        }

        /// <summary>
        /// These plain auto-properties raise no change events, so bound views do not see later
        /// writes to them.
        /// </summary>
        [JsonProperty("org_userid"), MaxLength(Config.USER_ORG_USERID_MAX_LENGTH)]
        public string OrgUserId { get; set; }

        [JsonProperty("logout_url"), MaxLength(120)]
        public string LogoutUrl { get; set; }

        [JsonProperty("parent_code"), MaxLength(Config.USER_PARENTCODE_MAX_LENGTH)]
        public string ParentCode { get; set; }

        /// <summary>
        /// The getter returns null while no locale is selected. The setter selects the first
        /// LocaleObj.All entry whose Code equals the value, raises no change event, and keeps the
        /// previous selection when nothing matches.
        /// </summary>
        [JsonProperty("locale"), MaxLength(Config.USER_LOCALE_MAX_LENGTH)]
        public string Locale
        {
            get
            {
                return SelectedLocaleObj?.Code;
            }
            set
            {
                foreach (var c in LocaleObj.All)
                {
                    if (c.Code == value)
                    {
                        SelectedLocaleObj = c;
                        break;
                    }
                }
            }
        }

        [Ignore, JsonIgnore]
        public LocaleObj SelectedLocaleObj { get; set; }

        /// <summary>
        /// Serialized as Item1 of the selected Config.CUSTOM1_OPTS tuple. The setter selects the
        /// first tuple whose Item1 equals the value and keeps the previous selection when none
        /// does. Item2 of the selection drives HasCustom1.
        /// </summary>
        [JsonProperty("custom1"), MaxLength(1)]
        public string Custom1
        {
            get
            {
                return SelectedCategoryObj?.Item1;
            }
            set
            {
                foreach (var c in Config.CUSTOM1_OPTS)
                {
                    if (c.Item1 == value)
                    {
                        SelectedCategoryObj = c;
                        break;
                    }
                }
            }
        }

        [Ignore, JsonIgnore]
        public Tuple<string, string> SelectedCategoryObj { get; set; }

        [Ignore, JsonIgnore]
        public bool HasCustom1
        {
            get
            {
                // True only when a category is selected and its second item is not empty.
                return SelectedCategoryObj != null && SelectedCategoryObj.Item2 != "";
            }
        }
        [Ignore, JsonIgnore]
        public string FullName
        {
            get
            {
                // With both names empty, the email stands in for the name. Otherwise Join always
                // inserts the space, so FirstName "Ann" with an empty LastName gives "Ann " with a
                // trailing space.
                if (String.IsNullOrEmpty(LastName) && String.IsNullOrEmpty(FirstName))
                    return Email;
                else
                    return string.Join(" ", new string[] { FirstName, LastName });
            }
        }
        /// <summary>
        /// Static, so it is shared by every instance. Reset reads it, so a value set before an
        /// instance is constructed becomes that instance's starting locale.
        /// </summary>
        [JsonIgnore]
        public static string DefaultLocale = "";

        [JsonIgnore]
        public string UserAccountMenuText
        {
            get
            {
                // Reads the backing field, which holds the same value as Email.
                return Config.SETTINGS_LBL + " | " + email;
            }
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate, even if a subscriber is removed between them.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads every public property of o's runtime type and writes each writable one onto this
        /// instance through the same PropertyInfo. Each write therefore needs this instance to be
        /// of that property's declaring type. Getter-only properties such as IsSignedIn and
        /// FullName are skipped by the CanWrite test. Apart from Email, the order of writes follows
        /// GetProperties.
        /// </summary>
        public void CopyAll<T>(T o)
        {
            PropertyInfo e = null;

            PropertyInfo[] Props = o.GetType().GetProperties();
            foreach (PropertyInfo c in Props)
            {
                // Email is held back because its setter announces the derived properties. Writing
                // it after the loop lets those events report the copied names, staff flag and
                // category.
                if (c.Name == "Email") e = c;
                else if (c.CanWrite)
                {
                    c.SetValue(this, c.GetValue(o, null));
                }
            }
            if (e != null) e.SetValue(this, e.GetValue(o, null));
        }

        /// <summary>
        /// Same as CopyAll, but the properties come from this instance's type and are read from o.
        /// An AccountModel can therefore take the account fields from an AppRegisterResponseModel
        /// while that subclass's extra fields, such as FInfo and Alert, are ignored.
        /// </summary>
        public void CopyOwnProperties<T>(T o)
        {
            PropertyInfo e = null;

            PropertyInfo[] Props = this.GetType().GetProperties();
            foreach (PropertyInfo c in Props)
            {
                if (c.Name == "Email") e = c;
                else if (c.CanWrite)
                {
                    c.SetValue(this, c.GetValue(o, null));
                }
            }
            if (e != null) e.SetValue(this, e.GetValue(o, null));
        }

        public AccountModel()
        {
            // Every new instance, including one created by deserialization before its values are
            // set, starts from the Reset defaults.
            Reset();
        }

        public void Reset()
        {
            // Clearing Sid first makes IsSignedIn false before the Email assignment at the end
            // raises its event for it.
            Sid = null;
            FirstName = "";
            LastName = "";
            IsStaff = false;
            OrgUserId = "";
            Phone = "";
            ParentCode = "";
            Locale = AccountModel.DefaultLocale;
            // On a fresh instance the option objects are still null, so these code assignments are
            // what select the "No" entries from each list.
            NotifyEmail = NotifyEmailObj.NO;
            HomeworkSound = true;
            NotifyPhone = NotifyPhoneObj.NO;
            Custom1 = "";
            LogoutUrl = "";
            Email = "";
        }

        [Ignore, JsonIgnore]
        public bool IsSignedInAndNotStaff
        {
            get
            {
                // A null IsStaff counts as not staff.
                return (Sid != null) && IsStaff != true;
            }
        }

        [Ignore, JsonIgnore]
        public bool IsSignedIn
        {
            get
            {
                return (Sid != null);
            }
        }

        /// <summary>
        /// Sid being non-null is the only test for being signed in.
        /// </summary>
        [JsonProperty("sid")]
        public long? Sid { get; set; }

        public bool CheckSignedIn(Page page, bool prompt = true, string promptTitle = null)
        {
            // The state is captured before any prompt. The sign-in prompt runs fire-and-forget, so
            // a signed-out call returns false at once and does not wait for the user to sign in.
            bool isSignedIn = IsSignedIn;
            if (isSignedIn == false)
            {
                if (prompt)
                {
                    TaskUtilities.FireAndForgetSafeAsync(App.SignInPrompt(promptTitle));
                }
                else
                {
                    App.NotSignedInAlert();
                }
            }
            return isSignedIn;
        }
    }
}
