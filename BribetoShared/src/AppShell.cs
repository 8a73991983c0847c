/*
 * Sets up the app's Shell by registering named routes to view types, binding the shell to the
 * current account and subscribing to message-bus events. Navigation events switch to the messages
 * or calendar tab, or go to the "signin" route. Open-news and push events are observed on the
 * main-thread scheduler and select the messages tab. Alert events show a translated dialog, queued
 * onto the main thread.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Bribeto.Shared.Events;
using Bribeto.SharedResources;
using ReactiveUI;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Maps route names to page types. It is filled once by RegisterRoutes, and Dictionary.Add
        /// throws on a repeated name.
        /// </summary>
        public Dictionary<string, Type> Routes { get; private set; } = new Dictionary<string, Type>();

        public AppShell()
        {
            InitializeComponent();

            // Routes are registered right after InitializeComponent, before any subscribed handler
            // can call GoToAsync("signin").
            RegisterRoutes();

            this.BindingContext = AccountManager.Instance.Account;

            MessageBus.Current.Listen<UserChangedEvent>().Subscribe(UserChangeEventHandler);
            MessageBus.Current.Listen<AlertEvent>().Subscribe(AlertEventHandler);

            MessageBus.Current.Listen<NavigateEvent>().Subscribe(NavigateEventHandler);

            // ForEachAsync starts the subscription, and its returned task is discarded. ObserveOn
            // keeps SelectMsgTab on the UI thread.
            MessageBus.Current.Listen<OpenNewsEvent>().ObserveOn(RxApp.MainThreadScheduler).ForEachAsync(_ => SelectMsgTab());
            MessageBus.Current.Listen<PushEvent>().ObserveOn(RxApp.MainThreadScheduler).ForEachAsync(_ => SelectMsgTab());

            // jump-start msgs
            _ = MsgViewModel.Instance;
        }

        void RegisterRoutes()
        {
            Routes.Add("hallpass", typeof(HallPassView));
            Routes.Add("usersettings", typeof(SettingsEditView));
            Routes.Add("help", typeof(HelpView));
            Routes.Add("signin", typeof(SignInView));
            Routes.Add("feedback", typeof(FeedbackView));

            foreach (var route in Routes)
            {
                Routing.RegisterRoute(route.Key, route.Value);
            }
        }

        protected override void OnNavigated(ShellNavigatedEventArgs args)
        {
            base.OnNavigated(args);

            // Only a section change tells the newly shown page, if it implements
            // IPageSelectedFromMenu, that it was chosen.
            if (args.Source == ShellNavigationSource.ShellSectionChanged) // menu item selected
            {
                if (Shell.Current.CurrentPage is IPageSelectedFromMenu page)
                {
                    // call page method
                    page.OnPageSelectedFromMenu();
                }
            }
        }

        public void UserChangeEventHandler(object sender)
        {
        }

        public void SelectMsgTab()
        {
            // msgs_tab is a named shell item, selected by setting CurrentItem rather than by route
            // navigation.
            Shell.Current.CurrentItem = msgs_tab;
        }

        public void NavigateEventHandler(object sender)
        {
            // Must presently use main thread to not trigger
            // 'System.InvalidOperationException: Push or modal navigation is only supported from the main thread (UI thread).'
            // exception which, seems kind of silly
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The event object arrives as the sender argument. Its MenuType picks the
                // destination, and unknown types get an alert instead.
                var evnt = (sender as NavigateEvent);

                // for navigating to main tabs, must set this way NOT selecting from menu.
                if (evnt.MenuType == MenuType.Msg)
                {
                    SelectMsgTab();
                }
                else if (evnt.MenuType == MenuType.Activity)
                {
                    Shell.Current.CurrentItem = calendar_tab;
                }
                else if (evnt.MenuType == MenuType.SignIn)
                {
                    await Shell.Current.GoToAsync("signin");
                }
                else
                {
                    // to modal
                    await this.DisplayAlert("Navigation", "Unexpected navigation", "OK");
                }
            });
        }

        public void AlertEventHandler(object sender)
        {
            AlertEvent evnt;
            // Any exception from the cast or the text check is swallowed here, so no alert is
            // shown for it.
            try
            {
                evnt = (sender as AlertEvent);

                if (!string.IsNullOrWhiteSpace(evnt.Alert))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Alert text is passed through App.TranslateException first. This runs
                        // later on the main thread, outside the surrounding try.
                        this.DisplayAlert(evnt.Title, App.TranslateException(evnt.Alert), AppResources.OK);
                    });
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
