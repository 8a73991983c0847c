/*
 * Holds app-wide settings for one brand: server URLs, sign-in client ids, feature switches,
 * labels, field length limits and theme colors. Most values are compile-time constants. The rest
 * are static fields set by the type's initializer in the order they are declared, and several
 * colors are parsed there from hex strings declared just above them with one shared converter. An
 * exception in any of these initializers surfaces as a TypeInitializationException on the first
 * use of Config.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using NodaTime;

namespace Bribeto.Shared
{
    public static class Config
    {
        /// <summary>
        /// Declared before every color field, because static initializers run in text order and an
        /// earlier use would find it still null.
        /// </summary>
        private static ColorTypeConverter _colorConverter = new ColorTypeConverter();


        // General Settings
        public const string COPYRIGHT_YEAR = "2023";
        public const long BRAND_ID = 99;
        public const string IOS_APP_ID = "com.example.schoolapp";
        public const string BRAND_NAME = "Northgate Owls";
        public const string BRAND_SHORTNAME = "Northgate Owls";
        public const string URL_BASE = "https://school.example/";
        public const string URL_ABOUT = "help/about?ref=apphelp2";
        public const long DEFAULT_FACILITY_ID = 196423;
        public const string GCM_ID = "YOUR_GCM_SENDER_ID";
        /// <summary>
        /// The zone is looked up in the bundled tz database once, at type initialization. An
        /// unknown id would throw there.
        /// </summary>
        public static readonly DateTimeZone TIME_ZONE = DateTimeZoneProviders.Tzdb["US/Pacific"];
        public const string URL_APPSTORE = "https://itunes.apple.com/us/app/northgate-owls/id0000000000?ls=1&mt=8";
        public const string URL_GOOGLEPLAY = "https://play.google.com/store/apps/details?id=com.example.schoolapp";
        public const string NAME = BRAND_NAME;
        public const string APP_RATE_URL = URL_GOOGLEPLAY;
        public const string REGISTER_URL = URL_BASE + "user/login";
        /// <summary>
        /// Starts empty and is a mutable static dictionary shared by the whole app.
        /// </summary>
        public static Dictionary<string, string> TOP_MENU_LINKS = new Dictionary<string, string>();
        public const string GOOGLE_OAUTH2_CLIENT_ID = "YOUR_GOOGLE_OAUTH2_CLIENT_ID.apps.googleusercontent.com";
        public const string GOOGLE_SERVER_OAUTH2_CLIENT_ID = "YOUR_GOOGLE_OAUTH2_CLIENT_ID.apps.googleusercontent.com";
        public const string AZUREAD_CLIENT_ID = "YOUR_AZUREAD_CLIENT_ID";
        /// <summary>
        /// Several domains are held in one comma-separated string.
        /// </summary>
        public const string SOCIAL_DOMAIN_HINTS = "students.example,district.example";
        public const string SOCIAL_OPTIONS ="google,azuread";
        public const bool SOCIAL_DOMAINS_UNRESTRICTED = true;
        public const string URL_DASHBOARD_BASE = "https://school.example/dashboard";
        public const string URL_DASHBOARD = "https://school.example/dashboard/?in_app";

        /// <summary>
        /// Because this is a property rather than a const, its value is read at run time instead of
        /// being copied into callers at compile time. It returns false.
        /// </summary>
        public static bool HAS_INACTIVITY_SIGNOUT { get { return false; } }
        public const bool HAS_DASHBOARD = true;
        public const bool HAS_CALENDAR = true;
        public const bool HAS_FACILITIES = true;
        public const bool HAS_FACILITIES_SUBSCR = true;        
        public const bool HAS_FACILITIES2 = true;
        public const bool HAS_FACILITIES2_SUBSCR = true;
        public const bool HAS_SIGNUP = true;
        public const bool HAS_SIGNUP_CODE = false;
        public const bool HAS_HALLPASS = true;
        public const bool HALLPASS_APP = false;
        public const bool HAS_HOME_TAB = true;
        public const bool HAS_CRASHTEST = false;
        public const bool HAS_CALENDAR_APP = true;

        public const bool HAS_CUSTOM1 = true;
        /// <summary>
        /// A mutable list of code and label pairs whose first entry has an empty code and an empty
        /// label.
        /// </summary>
        public static List<Tuple<string, string>> CUSTOM1_OPTS = new List<Tuple<string, string>>()
        { 
          new Tuple<string, string>("", ""),
          new Tuple<string, string>("S","Student"),
          new Tuple<string, string>("P","Parent"),
          new Tuple<string, string>("O","Other"),
          new Tuple<string, string>("A","Staff")
        };
        public const bool ENFORCE_CLASS_PER_PERIOD = false;
        public const bool CLASS_PERIOD_SORT = true;
        public const string BROWSER_APP_URL_PREFIXES = "";
        public const string WEBVIEW_FORCE_URLS = "";
        /// <summary>
        /// A composite format string that shows the full month name, the day, the four-digit year,
        /// a bar, and the weekday name, using the current culture.
        /// </summary>
        public const string LONG_DATE_FORMAT = "{0:MMMM d, yyyy | dddd}";
        public const string LOCALES_JSON_STR = "{}";
        public const string SOCIAL_SIGNIN_DOCKED = "top";
        public const bool MENU_LOGO_ASPECTFILL = false;        
        private const string menutype_default_str = "";
        const MenuType menutype_default_guess = MenuType.Classes ;
        /// <summary>
        /// A static field rather than a const, so it can be changed at run time. It starts as
        /// Classes.
        /// </summary>
        public static MenuType MENUTYPE_DEFAULT = MenuType.Classes;        
		public const int MAX_MSGLIST_TEXT_LENGTH = 150;
    	public const int INACTIVITY_SIGNOUT_SECS = 180;
        public const bool HAS_SMS = true;
        /// <summary>
        /// Two minutes written as seconds: 2 × 60 = 120.
        /// </summary>
        public const int RESUME_APPREG_SECS = 2 * 60;
        public const int RESUME_DELAY_SECS = 5;

        public const int BACKGROUND_FETCH_INTERVAL = 7200; // every two hours.

        // Home Page Section
        public const string HOME_LBL = "Home";
        public const string HOME_ICON = "home.png";

        // Staff Section
        public const string STAFFLIST_LBL = "Staff Contacts";

        // Facility Section
        public const string CUSTOMER_LBL = "School";
        public const string CUSTOMER_TXT = "school"; // used in "Please select your @CUSTOMER_TXT"
        public const string FACILITY_LBL = "Class";
        public const string FACILITIES_LBL = "Classes";
        public const string FACILITY_TXT = "class";  // used in "Please sign up for @FACILITY_TXT(s)..."
        public const string FACILITIES_TXT = "classes";
        public const string FACILITIES2_LBL = "Groups";
        public const string FACILITIES2_TXT = "groups";        
        public const string FACILITY2_EMPTY_TXT = "*";

        // HallPass Section
        public const string HALLPASS_LBL = "Hall Pass";

        // Signin Section
        public const string SIGNIN_TITLE  = "Parents / Other";
        public const bool HAS_SIGNIN_PROMPT = true;
        public const string APP_SIGNIN_HINT = "";

        // Messages Section
        public const bool HAS_MSG_ADD = true; // Allow Manually adding a message
        public const bool HAS_MSG_ADD_BY_USER = false; // Allow user posting a message
        public const string MSG_ADD_TITLE = "Quick Share"; // Title at top of screen for manually adding a message 

         
        //Make sure the categories are in the same order as the bit masks 0x01,0x02,0x04,0x08 (i.e. Grade level is last) 
        public const string FACILITIES1_CATEGORIES="Schools|Classes|Pod|Grade";

        public const bool HAS_GRADE_FILTER = false;
        public const bool SUBSCR_ALL_SCHOOLS = false;

        public const bool HAS_CLASSES = true;
        public const string USERENTRY_CLASS_LBL = "Class";
        /// <summary>
        /// These labels are read from resources once, at type initialization, so a culture change
        /// made later does not update them.
        /// </summary>
        public static string SETTINGS_LBL = Bribeto.SharedResources.AppResources.Settings;
        public static string SIGNUP_LBL = Bribeto.SharedResources.AppResources.SignUp;
        public static string SIGNOUT_LBL = Bribeto.SharedResources.AppResources.SignOut;
        public static string SIGNIN_LBL = Bribeto.SharedResources.AppResources.SignIn;
        public static string SAVE_LBL = Bribeto.SharedResources.AppResources.Save;

		/// <summary>
		/// The ?? "" keeps these strings non-null even when the resource lookup returns null.
		/// </summary>
		public static string PUSHNOTIFICATIONPROMPTSENDERS_TXT = Bribeto.SharedResources.AppResources.PushNotificationPromptSenders ?? "";
		public static string PUSHNOTIFICATIONPROMPTINSTRUCTIONFMT_TXT = Bribeto.SharedResources.AppResources.PushNotificationPromptInstructionFmt ?? "";

		// UI
		public static string COLOR_BASE_HEX = "#542e91";
        /// <summary>
        /// ConvertFromInvariantString returns an object that is cast to Color, and a malformed hex
        /// string would throw during type initialization.
        /// </summary>
        public static Color COLOR_BASE = (Color) _colorConverter.ConvertFromInvariantString(COLOR_BASE_HEX);

        public static string COLOR_THEME_HEX = "#542e91";        
        public static Color COLOR_THEME = (Color) _colorConverter.ConvertFromInvariantString(COLOR_THEME_HEX);
        /// <summary>
        /// Parsed from the theme hex, so it starts equal to COLOR_THEME, but it is a separate field
        /// that can be changed on its own.
        /// </summary>
        public static Color COLOR_ACTIVE = (Color) _colorConverter.ConvertFromInvariantString(COLOR_THEME_HEX);

		public static string COLOR_TEXT_TITLEBAR_HEX = "#c0c0c0";
        public static Color COLOR_TEXT_TITLEBAR =(Color) _colorConverter.ConvertFromInvariantString(COLOR_TEXT_TITLEBAR_HEX);        
        public static Color COLOR_TEXT_LISTHDR =(Color)  _colorConverter.ConvertFromInvariantString(COLOR_THEME_HEX);
        public static Color COLOR_LOGO_BKGND = (Color)_colorConverter.ConvertFromInvariantString(COLOR_THEME_HEX);

        /// <summary>
        /// Replacing "#" with "#80" turns "#c0c0c0" into "#80c0c0c0". That is an ARGB string with
        /// alpha 0x80, which is 128 out of 255.
        /// </summary>
        public static string COLOR_TEXT_TABBAR_UNSEL_HEX = COLOR_TEXT_TITLEBAR_HEX.Replace("#", "#80"); // 50% alpha titlebar text
		public static Color COLOR_SUBTITLE = (Color) _colorConverter.ConvertFromInvariantString ("#939393");
		public static Color COLOR_SEPARATOR = (Color)_colorConverter.ConvertFromInvariantString(COLOR_THEME_HEX);

        public static Color COLOR_TEXT_HEADLINE =(Color) _colorConverter.ConvertFromInvariantString("#FFFFFF");
        public static Color COLOR_HEADLINE_BKGND =(Color) _colorConverter.ConvertFromInvariantString(COLOR_THEME_HEX);
        public static Color COLOR_ICON =(Color) _colorConverter.ConvertFromInvariantString(COLOR_THEME_HEX);
        public static Color COLOR_ACCOUNTROW_BKGND = (Color) _colorConverter.ConvertFromInvariantString("#FFFFFF");
        /// <summary>
        /// The event colors use named Xamarin.Forms colors and do not follow the theme hex.
        /// </summary>
        public static Color COLOR_EVENT_HOMEWORK = Color.Red;
        public static Color COLOR_EVENT_CALENDAR = Color.Green;
        public static Color COLOR_EVENT_USER = Color.Blue;
        public const int USER_EMAIL_MAX_LENGTH = 75;
        public const int USER_PASSWORD_MAX_LENGTH = 128;
        public const int USER_FIRSTNAME_MAX_LENGTH = 30;
        public const int USER_LASTNAME_MAX_LENGTH = 30;
        public const int USER_PHONE_MAX_LENGTH = 10;
        public const int USER_ORG_USERID_MAX_LENGTH = 20;
        public const int USER_PARENTCODE_MAX_LENGTH = 12;
        public const int USER_LOCALE_MAX_LENGTH = 10;

        /// <summary>
        /// The image source is created once, at type initialization, and shared by every user of
        /// this field.
        /// </summary>
        public static ImageSource ICON_IMAGESOURCE = ImageSource.FromFile("res/drawable/homeimage.png");
    }
}
