/*
 * Builds the help and message pages: a feedback form, a help menu, a menu list loaded through a
 * view model, a page showing one message, and a template chooser for message rows. The feedback
 * form checks its two fields on the device, then hands a FeedbackItem to its HelpViewModel and
 * keeps the send button disabled while that call runs. The help page builds its rows once, adding
 * some only when the version name or a configured rating address calls for them. The message page
 * shows either the message's link or its text as escaped HTML, and ties a MessageWebViewDelegate's
 * push subscription to the page appearing and disappearing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Bribeto.SharedResources;

namespace Bribeto.Shared
{
    /// <summary>
    /// Feedback form: the email entry and the send button share one horizontal row, and the message
    /// editor fills the remaining height inside a stack whose one-unit padding over a grey
    /// background draws a thin frame around it.
    /// </summary>
    public class FeedbackView : BaseView
    {
        readonly StackLayout stack;
        readonly Label InstructionsLabel;
        readonly Entry EmailEntry;
        readonly Label MessageLabel;
        readonly Editor MessageEntry;
        /// <summary>
        /// Disabled while SendFeedback awaits the view model, so a second tap cannot start another
        /// send before the first finishes; the finally block in SendFeedback turns it back on.
        /// </summary>
        protected Button _btnSubmit;

        public FeedbackView()
        {
            stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(8, 8, 8, 8),
            };

            // Set some content
            InstructionsLabel = new Label
            {
                Text = string.Format("To contact your {0}, please see the {1} screen. This form is for comments or questions regarding this app only. We'd love to hear your feedback!", Config.CUSTOMER_TXT, Config.HOME_LBL),
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
            };
            EmailEntry = new Entry
            {
                Placeholder = "Your email",
                Keyboard = Keyboard.Email,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            MessageLabel = new Label
            {
                Text = "Message:",
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            };
            MessageEntry = new Editor
            {
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Spellcheck | KeyboardFlags.Suggestions),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // SendFeedback casts BindingContext to HelpViewModel. Any other binding context makes
            // that cast throw inside its try, and the error is only logged.
            this.BindingContext = new HelpViewModel();

            this.Title = AppResources.Feedback;
            this.IconImageSource = "help.png";

            // Build the page.
            stack.Children.Add(InstructionsLabel);

            var stackDetails = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(8, 8, 8, 8),
            };

            stackDetails.Children.Add(EmailEntry);

            _btnSubmit = new Button
            {
                Text = "Send",
                HorizontalOptions = LayoutOptions.Center,

            };
            AutomationProperties.SetIsInAccessibleTree(_btnSubmit, true);
            AutomationProperties.SetName(_btnSubmit, "Send");
            AutomationProperties.SetHelpText(_btnSubmit, "Tap to send your message.");

            // SendFeedback is async void, so this handler returns at once; SendFeedback catches
            // its own errors, and none reach the click event.
            _btnSubmit.Clicked += (sender, args) =>
            {
                SendFeedback();
            };

            stackDetails.Children.Add(_btnSubmit);
            stack.Children.Add(stackDetails);

            stack.Children.Add(MessageLabel);

            var stackMessage = new StackLayout
            {
                Padding = new Thickness(1, 1, 1, 1),
                BackgroundColor = Color.FromHex("DDDDDD"),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            stackMessage.Children.Add(MessageEntry);
            stack.Children.Add(stackMessage);

            base.Content = stack;
        }

        /// <summary>
        /// Runs on each appearance, so the email follows the current account. With an account that
        /// has a Sid, the field holds the account email and is locked. Otherwise it is cleared and
        /// editable, which also drops any address typed on an earlier visit.
        /// </summary>
        protected override void OnAppearing()
        { 
            if (AccountManager.Instance.Account != null)
            {
                if (AccountManager.Instance.Account.Sid != null)
                {
                    EmailEntry.Text = AccountManager.Instance.Account.Email;
                    EmailEntry.IsEnabled = false;
                    return;
                }
            }
            EmailEntry.Text = "";
            EmailEntry.IsEnabled = true;
        }

        /// <summary>
        /// Resets both highlights first, so a field corrected since the last attempt loses its
        /// yellow. Both checks always run, so both bad fields are marked together. For example,
        /// "a@b" fails (3 characters), "ab@cd" passes (5 characters with @), "Hi" fails as a
        /// message and "Hey!" passes at exactly 4.
        /// </summary>
        protected virtual bool Validate() {
            bool result = true;
            EmailEntry.BackgroundColor = Color.Default;
            MessageEntry.BackgroundColor = Color.Default;
            if (EmailEntry.Text == null || EmailEntry.Text.Length < 5 || !EmailEntry.Text.Contains("@"))
            {
                EmailEntry.BackgroundColor = Color.Yellow;
                result = false;
            }
            if (MessageEntry.Text == null || MessageEntry.Text.Length < 4)
            {
                MessageEntry.BackgroundColor = Color.Yellow;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Order matters: validation runs before the button is disabled, and the finally block
        /// re-enables it on every path, including an early return or an exception. A failed send is
        /// written only to the console; the entered text stays in the form either way.
        /// </summary>
        protected async void SendFeedback()
        {
            try
            {
                if (!Validate())
                    return;
                _btnSubmit.IsEnabled = false;
                FeedbackItem item = new FeedbackItem { Email = EmailEntry.Text, Message = MessageEntry.Text};
                await ((HelpViewModel)BindingContext).SendFeedback(item);
            }
            catch (Exception e)
            {
                Console.WriteLine("SendFeedback: {0}", e.GetBaseException().Message);
            }
            finally
            {
                _btnSubmit.IsEnabled = true;                
            }
        }
    }

    /// <summary>
    /// Help menu built once in the constructor, with the version footer below it. The row Url
    /// values take three forms: absolute web addresses, app-relative paths such as "/i/faq", and
    /// "internal:feedback".
    /// </summary>
    public class HelpView : BaseView
    {
        public HelpView()
        {
            this.Title = App.MakeTitle(AppResources.AppHelp);
            this.IconImageSource = "apphelp.png";

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };

            // The platform's IXAppInfo supplies the version name and code for the footer and for
            // the release-notes check below.
            IXAppInfo appInfo = DependencyService.Get<IXAppInfo>();

            // Set some content
            Label label = new Label
            {
                Text = string.Format("v{0}({1}) | ©{2} Bribeto Solutions Inc.", appInfo.GetVersionName(), appInfo.GetVersionCode(), AppVersionData.YEAR),
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
            };

            // Menus
            List<CommandListItem> list = new List<CommandListItem>();
            // A plain prefix test: "5.0" and "5.0.2" match, and so does "5.01". A name like "4.9"
            // leaves the release-notes row out.
            if(appInfo.GetVersionName().StartsWith("5.0")) {
                list.Add(new CommandListItem
                {
                    Title = "What's new in 5.0?",
                    Subtitle = "For users of previous app versions.",
                    Url = "https://school-app.example/i/784372#apzr=nav",
                    ImageSource = "document.png"
                });
            }
            list.Add(new CommandListItem
            {
                Title = "FAQ",
                Subtitle = "Frequently Asked Questions",
                Url = "/i/faq",
                ImageSource = "apphelp.png"
            });
            list.Add(new CommandListItem
            {
                Title = "Share This App",
                Subtitle = "Help spread the word!",
                Url = "/share_app",
                ImageSource = "share.png"
            });
            list.Add(new CommandListItem
            {
                Title = AppResources.Feedback,
                Subtitle = "Tell us what you think about this App",
                Url = "internal:feedback",
                ImageSource = "feedback.png"
            });

            // The rating row appears only when APP_RATE_URL has visible characters; null, empty or
            // spaces-only values omit it.
            if (!string.IsNullOrWhiteSpace(Config.APP_RATE_URL))
            {
                list.Add(new CommandListItem
                {
                    Title = "Rate This App",
                    Subtitle = "Review \"" + Config.NAME + "\" in Google Play",
                    Url = Config.APP_RATE_URL ?? "",
                    ImageSource = "rating.png"
                });
            }

            list.Add(new CommandListItem
            {
                Title = "About This App",
                Subtitle = "Developed for you by Bribeto Solutions",
                Url = "https://school-app.example/help/about?ref=apphelp2",
                ImageSource = "a.png"
            });
            list.Add(new CommandListItem
            {
                Title = AppResources.AppTerms,
                Subtitle = "Use of this app is subject to these terms.",
                Url = "https://school-app.example/help/terms?ref=apphelp#apzr=nav",
                ImageSource = "document.png"
            });
            list.Add(new CommandListItem
            {
                Title = "Privacy Policy",
                Subtitle = "Bribeto Solutions' Privacy Policy",
                Url = "/i/privacy",
                ImageSource = "document.png"
            });

            // The row height comes from CommandListCell so that these rows match the cells the
            // list draws.
            CommandListView listview = new CommandListView
            {
                ItemsSource = list,
                RowHeight = (int)CommandListCell.GetRowHeight()
            };

            // The list goes in first, so the version label, set to End vertically, sits under the
            // menu.
            stack.Children.Add(listview);
            stack.Children.Add(label);

            base.Content = stack;
        }
    }

    /// <summary>
    /// A menu list filled by InfoMenuViewModel from tag, urlPath and match_tag. An activity
    /// indicator bound to the model's IsBusy is centred over the list while it loads.
    /// </summary>
    class InfoMenuView : BaseView
    {
        /// <summary>
        /// An as-cast, so it gives null instead of throwing if BindingContext is replaced with
        /// another type.
        /// </summary>
        InfoMenuViewModel ViewModel => BindingContext as InfoMenuViewModel;

        public InfoMenuView(string tag, string urlPath, string title, bool grouped = false, string match_tag = ".*")
        {
            BindingContext = new InfoMenuViewModel(tag, urlPath, title, match_tag);

            // Define the cell style.
            var listTemplate = new DataTemplate(typeof(CommandListCell));

            var listview = new CommandListView
            {
                ItemTemplate = listTemplate,
                HasUnevenRows = true,
                RowHeight = (int)CommandListCell.GetRowHeight(),
                IsGroupingEnabled = grouped
            };
            // Both branches use the same source. With grouping on, each group in infoMenuManager
            // must expose a Key property, which the group display binding and the ListHeaderCell
            // headers read.
            if (grouped)
            {
                listview.ItemsSource = ViewModel.infoMenuManager;
                listview.GroupDisplayBinding = new Binding("Key");
                listview.GroupHeaderTemplate = new DataTemplate(typeof(ListHeaderCell));
            }
            else
            {
                listview.ItemsSource = ViewModel.infoMenuManager;
            }


            var activity = new ActivityIndicator
            {
                Color = Config.COLOR_THEME,
                IsEnabled = true,
            };
            // IsVisible and IsRunning both follow IsBusy, so the spinner is shown and animated
            // only while the model is busy. The binding resolves against the page's
            // InfoMenuViewModel.
            activity.SetBinding(IsVisibleProperty, "IsBusy");
            activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            // And our composite layout
            var stack = new LayoutWithStatus(0.5);
            stack.AddFullView(listview);
            stack.AddCentered(activity,0.5,0.5);
            Content = stack;
        }
    }

    internal class AnyBrandStaffListView : InfoMenuView
    {
        /// <summary>
        /// With a facility id, for example 12, the path becomes "user/staff.json?f=12"; with null
        /// it asks for the unfiltered list. The staff list is always grouped.
        /// </summary>
        public AnyBrandStaffListView(ulong? facility_id): base("staff",
                facility_id != null ? string.Format("user/staff.json?f={0}", facility_id) : "user/staff.json",
                "Staff Contacts", grouped: true)
        {
        }
    }

    /// <summary>
    /// Shows one MsgModel: a share button in the toolbar, the sender and date in bold header
    /// labels, then the body in a NestedWebView with a status overlay.
    /// </summary>
    public class MsgDetailView : BaseView
    {
        protected MessageWebViewDelegate MessageWebViewDelegate;
        protected LayoutWithStatus WebLayout;

        public MsgDetailView(MsgModel item)
        {
            BindingContext = item;
            this.Title = "Message";

            var menu = new ToolbarItem()
            {
                IconImageSource = "share.png",
                Text = "Share",
                Priority = 0
            };
            menu.Clicked += (object sender, EventArgs args) =>
            {
                try
                {
                    var info = DependencyService.Get<IXAppInfo>();
                    string url;
                    // Without its own link, a message is shared by its id on the site's m/ path.
                    // For example, Id 42 gives an address ending in "m/42".
                    if (string.IsNullOrEmpty(item.Link))
                    {
                        url = string.Format("{0}m/{1}",
                          "https://school-app.example/",
                          item.Id);
                    }
                    else
                    {
                        url = item.Link;
                    }
                    string title = "Share News - " + item.PublishDate;
                    // The body is the date and title on one line, then the text, then a blank line
                    // and an attribution naming Config.NAME.
                    string body = string.Format("{0} {1}\n{2}\n\n(Shared from the \"{3}\" app.)\n",
                          item.PublishDate,
                          item.Title,
                          item.Text,
                          Config.NAME);
                    // The exclusion array is empty, so every share target the platform offers
                    // stays available.
                    CrossShare.Current.Share(new ShareMessage
                    {
                        Text = body,
                        Title = title,
                        Url = url
                    }, new ShareOptions
                    {
                        ExcludedUIActivityTypes = new ShareUIActivityType[]
                        {
                        }
                    });
                }
                catch (Exception ex)
                {
                    // A share failure becomes an alert showing the exception text. The alert's
                    // task is not awaited, so the handler returns while the alert is still open.
                    DisplayAlert("Share", "Unable to share (" + ex.Message + ")", "OK");
                }
            };
            ToolbarItems.Add(menu);

            // Status changes from the web view go through SetStatus and end up on WebLayout's
            // status overlay.
            var wv = new NestedWebView(status =>
            {
                SetStatus(status);
            });

            var activity = new ActivityIndicator
            {
                Color = Config.COLOR_THEME,
                IsEnabled = true,
            };

            var name = new Label
            {
                Margin = new Thickness(0, 1, 0, 1),
                LineBreakMode = LineBreakMode.NoWrap,
                FontAttributes = FontAttributes.Bold,
                Style = Device.Styles.SubtitleStyle,
                BackgroundColor = Config.COLOR_BASE,
                TextColor = Config.COLOR_TEXT_TITLEBAR,
                Text = item.FName,
            };
            var date = new Label
            {
                Margin = new Thickness(0, 1, 0, 1),
                LineBreakMode = LineBreakMode.NoWrap,
                FontAttributes = FontAttributes.Bold,
                Style = Device.Styles.SubtitleStyle,
                TextColor = Config.COLOR_THEME,
                Text = item.PublishDate,
            };

            WebLayout = new LayoutWithStatus(0.5);
            WebLayout.AddFullView(wv);
            // So, it will be drawn on top of the webview.
            WebLayout.Children.Add(activity);
            // Called after the web view and spinner are added, so setup sees both children.
            WebLayout.CompleteSetup();

            var s = new StackLayout
            {
                Children = { name, date, WebLayout }
            };
            Content = s;

            // A link is loaded as is. Only links with the app's message-page prefixes get a
            // MessageWebViewDelegate; for other links the field stays null and the appearance
            // handlers skip it.
            if (!string.IsNullOrEmpty(item.Link))
            {
                wv.Source = item.Link;
                if (MessageWebViewDelegate.IsMatch(item.Link))
                {
                    MessageWebViewDelegate = new MessageWebViewDelegate(wv);
                }

            }
            else
            {
                // Without a link, the text is HTML-encoded inside a pre block with pre-wrap, so
                // its line breaks stay and long lines wrap to the screen. A null Text gives an
                // empty page.
                wv.Source = new HtmlWebViewSource { Html =
                    string.Format("<html>\n"
                        +"<head>\n"
                        +"    <meta name='viewport' content='width=device-width, initial-scale=1, minimum-scale=1, user-scalable=yes'>\n"
                        +"    <link href='//fonts.googleapis.com/css?family=Lato:400' rel='stylesheet' type='text/css' />\n"
                        +"</head>\n"
                        +"<body style='font-size:16px;font-family:\"Lato\",sans-serif;'>\n"
                        + "<pre style='font-family:inherit;white-space: pre-wrap; word-break: keep-all;'>\n{0}\n</pre>\n"
                        +"</body></html>",
                    System.Net.WebUtility.HtmlEncode(item.Text ?? ""))
                };
                SetStatus("");
            }
        }

        protected void SetStatus(String status)
        {
            // Can be null if the (new) webview starts loading before we have created the layout.
            if (null != WebLayout) WebLayout.SetStatus(status);
        }

        /// <summary>
        /// Starts the delegate's push listener each time the page shows; OnDisappearing disposes
        /// it, so reloads happen only while the page is visible.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (MessageWebViewDelegate != null)
            {
                MessageWebViewDelegate.OnAppearing();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (MessageWebViewDelegate != null)
            {
                MessageWebViewDelegate.OnDisappearing();
            }
        }
    }

    /// <summary>
    /// Picks a row template per message. All four templates are assigned by the caller through
    /// these properties.
    /// </summary>
    public class MsgDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MsgIconTemplate { get; set; }
        public DataTemplate MsgImageTemplate { get; set; }
        public DataTemplate MsgWideImageTemplate { get; set; }
        public DataTemplate MsgTintedIconTemplate { get; set; }

        /// <summary>
        /// Phones show a wide layout only for a first image at least 400 wide and no taller than
        /// wide. For example, 800×600 (ratio 1.33) goes wide, 600×800 (0.75) and 300×200 (width
        /// under 400) do not, and a height of 0 gives an infinite ratio, which goes wide. Messages
        /// without an image use MsgIconTemplate when Icon is "blank" and the tinted template
        /// otherwise. Items that are not MsgModel make the cast throw.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var vm = (MsgModel)item;
            if(vm.HasImage())
            {
                if (Xamarin.Essentials.DeviceInfo.Idiom != DeviceIdiom.Phone)
                    return MsgImageTemplate;

                Attachment a;
                a = vm.GetFirstImage();
                if ((a != null) && (a.X >= 400) && (((double)a.X) / a.Y >= 1.0))
                    return MsgWideImageTemplate;

                return MsgImageTemplate;
            }
            else if (vm.Icon == "blank")
                return MsgIconTemplate;

            return MsgTintedIconTemplate;
        }
    }
}
