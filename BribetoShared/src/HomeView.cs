/*
 * Hosts the slide-out menu shell: a master menu page plus a detail area that shows one navigation
 * stack per menu entry. Menu taps and message-bus navigate and open-news events all go through
 * NavigateAsync. NavigateAsync builds a branded navigation page for a MenuType on first use and
 * caches it. Sign-out, dashboard and modal links act without changing the detail. Alert events
 * become dialogs on the main thread, and on phones the menu opens once on first appearance unless
 * a launch message id is already set.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using System.Threading.Tasks;
using System.Reactive.Linq;
using ReactiveUI;
using Bribeto.Shared.Events;
using Bribeto.SharedResources;

namespace Bribeto.Shared
{
    public class HomeView : MasterDetailPage
    {
        /// <summary>
        /// Cache of built stacks keyed by menu entry; an entry is created on first selection and
        /// reused afterwards, so each stack keeps its own history.
        /// </summary>
        public readonly Dictionary<MenuType, NavigationPage> pages;
        /// <summary>
        /// Set on every NavigateAsync call, even for entries that only show a dialog or a modal
        /// page; MenuPage reads it to detect that sign-in was the current entry.
        /// </summary>
        public MenuType lastMenuSelected;
        /// <summary>
        /// Stops the phone-only auto-open from running more than once across Appearing events.
        /// </summary>
        private bool resetInitialIsPresented;

        public HomeView()
        {
            MessageBus.Current.Listen<AlertEvent>().Subscribe(AlertEventHandler);
            MessageBus.Current.Listen<NavigateEvent>().Subscribe(NavigateEventHandler);

            IsGestureEnabled = true;
            pages = new Dictionary<MenuType, NavigationPage>();

            Master = new MenuPage(this);
			this.BindingContext = new BaseViewModel() { Icon = "slideout.png" };

            // Builds and shows the messages stack during construction, so Detail is set before the
            // page first appears.
            NavigateAsync(MenuType.Msg);

            MessageBus.Current.Listen<OpenNewsEvent>()
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .ForEachAsync((sender) =>
            {
                NavigateAsync(MenuType.Msg);
            });

            InvalidateMeasure();

            if (Device.Idiom != TargetIdiom.Tablet)
            {
                // The loop body runs at most once: after a 50 ms delay it sets the flag and opens
                // the menu, and the next check breaks out. A launch message id that is already set
                // skips the opening entirely.
                Appearing += async (sender, e) =>
                {
                    try
                    {
                        while ((App.Instance?.LaunchMsgId ?? null) == null)
                        {
                            if (resetInitialIsPresented)
                                break;

                            await Task.Delay(50);
                            resetInitialIsPresented = true;
                            SetIsPresented(true);
                        }

                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("Appearing-IsPresented: {0}", e1.GetBaseException().Message);
                    }
                };
            }
        }

        protected Page NewSignInView()
        {
            return new SignInOptionView();
        }

        /// <summary>
        /// Despite the name this method is synchronous; the dialogs and modal pushes it starts are
        /// not awaited.
        /// </summary>
        public void NavigateAsync(MenuType id)
        {
            lastMenuSelected = id;
            NavigationPage page;
            // Only entries not yet cached are built here; cached entries go straight to the lookup
            // below.
            if (!pages.ContainsKey(id))
            {
                switch (id)
                {
                    case MenuType.Msg:
                        pages.Add(id, new BrandedNavigationPage(new MsgView()));
                        break;
					case MenuType.Activity:
						pages.Add(id, new BrandedNavigationPage (new CalendarTabsView ()));
						break;
					case MenuType.UserEntry:
						pages.Add(id, new BrandedNavigationPage(new HomeworkView()));
						break;
					case MenuType.Classes:
						pages.Add(id, new BrandedNavigationPage (new SubscribedClassesView()));
						break;
					case MenuType.Groups:
						pages.Add(id, new BrandedNavigationPage (new SubscribedGroupsView () ));
						break;
					case MenuType.Information:
						pages.Add(id, new BrandedNavigationPage (new SchoolDetailsView()));
						break;
					case MenuType.HallPass:
						pages.Add (id, new BrandedNavigationPage (new HallPassView ()));
						break;
					case MenuType.Staff:
						pages.Add(id, new BrandedNavigationPage(new StaffListView("Staff Contacts")));
						break;
					case MenuType.SignIn:
						pages.Add (id, new BrandedNavigationPage (NewSignInView ()));
						break;
					// Sign-out caches no page. It closes the menu, asks for confirmation and
					// returns. Logout runs only when the user taps OK, and a faulted dialog task
					// is just logged. The continuation may run off the UI thread, and Logout
					// switches to the main thread itself.
					case MenuType.SignOut:
						SetIsPresented(false);
                        DisplayAlert("Are you sure?", "You will be signed out.", AppResources.OK, AppResources.Cancel).ContinueWith((alertTask) =>
                        {
                            if (alertTask.IsFaulted)
                            {
                                Console.WriteLine(alertTask.Exception);
                                return;
                            }
                            if (alertTask.Result)
                            {
                                Logout();
                            }
                        });
                        return;
                    case MenuType.Account:
						pages.Add (id, new BrandedNavigationPage (new SettingsView ()));
						break;
					case MenuType.AppHelp:
						pages.Add (id, new BrandedNavigationPage (new HelpView ()));
						break;
                    // A new dashboard modal page is pushed on every selection and nothing is
                    // cached, so the current detail stays in place.
                    case MenuType.Dashboard:
                        SetIsPresented(false);
                        Navigation.PushModalAsync(new BrandedNavigationPage (new WebViewModalPage ("https://portal.example/dashboard/?in_app", AppResources.Dashboard)));
                        return;
                    case MenuType.TopLink1:
					case MenuType.TopLink2:
					case MenuType.TopLink3:
						try {
							SetIsPresented (false);
							// Maps TopLink1..TopLink3 to indexes 0..2 of the menu's link names;
							// for example, TopLink2 gives index 1. A missing index or config key
							// throws, is logged below, and leaves the detail unchanged.
							var name = (Master as MenuPage).TopMenuLinks [(int)id - (int)MenuType.TopLink1];
							var url = Config.TOP_MENU_LINKS [name];
							bool useModal = false;
							// PageForUrl may set useModal. A modal page is pushed fresh each time
							// and is not cached, while any other page is cached like a fixed
							// entry. A null page adds nothing, so the lookup below returns early.
							var linkPage = CommandListViewGeneric<CommandListCell>.PageForUrl (url, name, ref useModal);
							if (linkPage != null) {
								if (useModal) {
									Navigation.PushModalAsync(new BrandedNavigationPage(linkPage));
									return;
								} else {
									pages.Add(id, new BrandedNavigationPage(linkPage));
								}
							}
						} catch (Exception e2) {
							Console.WriteLine (e2.GetBaseException ().Message);
							return;
						}
						break;
                }
            }

            // Reached for both cached and newly built entries; a MenuType with no case in the
            // switch finds nothing here and returns.
            pages.TryGetValue(id, out page);
            if (page == null)
                return;

            (page.CurrentPage as IPageSelectedFromMenu)?.OnPageSelectedFromMenu();

            // Replacing Detail shows the chosen stack, and App.NavigationPage is pointed at it so
            // other code pushes onto the visible stack.
            Detail = page;
			App.NavigationPage = page.Navigation;
            SetIsPresented(false);
        }

        /// <summary>
        /// Any exception from setting IsPresented is logged and swallowed, so callers can invoke
        /// this on any layout without a guard.
        /// </summary>
        public void SetIsPresented(bool isPresented)
        {
            try
            {
                IsPresented = isPresented;
            }
            catch (Exception e1)
            {
                Console.WriteLine("SetIsPresented: {0}", e1.Message);
            }
        }

        /// <summary>
        /// Switches to the messages stack first, so a logout web page, if needed, is pushed onto
        /// that stack. If a logout URL exists and the social sign-out returns false, the URL is
        /// opened in a web page. Then the account logout runs, and a three-second toast reports
        /// success or failure.
        /// </summary>
        protected void Logout()
        {
			Device.BeginInvokeOnMainThread (async () => {
                NavigateAsync(MenuType.Msg);
                string logoutUrl = AccountManager.Instance.LogoutUrl;
                if (!String.IsNullOrEmpty(logoutUrl)) {
					ISocialSigninService socialSignIn = new SocialSigninService ();
					if (!socialSignIn.SignOut ()) {
						await Detail.Navigation.PushAsync (new WebViewPage (logoutUrl, Config.SIGNOUT_LBL), App.UseAnimation ());
					}
                }

				await AccountManager.LogoutAsync (success => {
					Toaster toaster = new Toaster ();
					toaster.Notify (AppResources.SignOut, success ? "You have signed out." : "Sign out unsuccessful.", TimeSpan.FromSeconds (3));
				});
            });
        }

        /// <summary>
        /// Calls the base handler but always returns true, so the back button is always reported as
        /// handled here.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }

        /// <summary>
        /// Bus events may arrive on any thread, so navigation is posted to the main thread.
        /// </summary>
        public void NavigateEventHandler(object sender)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var evt = sender as NavigateEvent;
                NavigateAsync(evt.MenuType);
            });
        }

        /// <summary>
        /// Logs out only when an account exists and is signed in; a null manager or account leaves
        /// the session alone.
        /// </summary>
        public void InactivityTimeoutEventHandler(object sender)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AccountModel account = AccountManager.Instance?.Account;
                if (account?.IsSignedIn == true)
                {
                    Logout();
                }
            });
        }

        /// <summary>
        /// Alerts that are null, empty or whitespace are ignored. Any exception, including from a
        /// sender that is not an AlertEvent, is swallowed.
        /// </summary>
        public void AlertEventHandler(object sender)
        {
            try
            {
                AlertEvent evnt = sender as AlertEvent;
                if (!string.IsNullOrWhiteSpace(evnt.Alert))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert(evnt.Title, App.TranslateException(evnt.Alert), AppResources.OK);
                    });
                }
            }
            catch (Exception)
            {

            }
        }
    }

	/// <summary>
	/// Staff contact list loaded under the "staff" key from user/staff.json, with the title and tag
	/// filter passed through to InfoMenuView.
	/// </summary>
	internal class StaffListView : InfoMenuView {
		public StaffListView( string title = "Staff Contacts", string match_tag = ".*" ) : base( "staff", "user/staff.json", title, true, match_tag ) {
		}
	}
}
