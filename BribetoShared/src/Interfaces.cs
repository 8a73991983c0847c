using System;
using System.Globalization;
using System.Collections.Generic;

using Xamarin.Forms;
using SQLite;

namespace Bribeto.Shared
{
    public interface ICommandListItem
    {
        string Title { get; set; }
        string Subtitle { get; set; }
        string Url { get; set; }
        string ImageSource { get; }
    }

    public interface IXAppInfo
    {
        string GetVersionName();
        int GetVersionCode();

        void OpenCalendar(DateTime date);

        bool OpenInAppIfInstalled(string web_url);

        void TrackEvent(string eventName);

        void TrackEvent(string eventName, IDictionary<string, string> parameters);
    }

    public interface IInfoMenuManager : System.Collections.IEnumerable
    {
        /// <summary>
        /// Takes an untyped object, so the caller and the implementer must agree on the real list
        /// type.
        /// </summary>
        void SortToTargetList(object items);
        int Count { get; }
    }

    // Interface used by Page to tell Page it's about to be displayed.
    // Only difference between ContentPage.OnAppearing and OnPageSelectedFromMenu is
    // OnAppearing is called when we go to the page via menu, but also when we return
    // from a previously selected page. This is our reset/reload notification.
    internal interface IPageSelectedFromMenu
    {
        /// <summary>
        /// Kept apart from OnAppearing so a page reloads only when chosen from the menu, not when
        /// the user comes back to it.
        /// </summary>
        void OnPageSelectedFromMenu();
    }

    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }

    public interface IGoogleSigninService
    {
        /// <summary>
        /// An empty hint means no account is suggested; the result arrives through the callback,
        /// not a return value.
        /// </summary>
        void Login(Action<GoogleLoginResponse> OnLoginComplete, String loginHint = "");
        void Logout();
    }

    /// <summary>
    /// Order sets each member's number, so inserting or reordering changes any value already stored
    /// or sent as a number.
    /// </summary>
    public enum MenuType
    {
        Msg,
        Activity,
        UserEntry,
        Classes,
        Groups,
        Information,
        Staff,
        Account,
        SignIn,
        SignOut,
        AppHelp,
        Dashboard,
        HallPass,
        TopLink1,
        TopLink2,
        TopLink3,
    }
    public interface IAllaNorDB
    {
        SQLiteAsyncConnection GetDatabaseConnection();
    }
}
