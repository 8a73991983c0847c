/*
 * Presents the sign-in choices: a standard account row with a navigation Url, followed by social
 * rows built from a comma-separated provider list. Tapping a social row, marked by URL_IGNORE,
 * chooses a provider from the row's image name. It then hides the list behind a "Signing In..."
 * label while SocialSigninService runs and shows any returned error in an alert. ShowBusyMessage
 * switches between the list and that label, so both fields must be set before it is called.
 */
using System;
using Xamarin.Forms;
using ReactiveUI;
using System.Collections.Generic;

namespace Bribeto.Shared
{
	class SignInOptionView : BaseView
	{
		/// <summary>
		/// This is null when BindingContext holds something other than a SignInViewModel.
		/// </summary>
		protected SignInViewModel ViewModel { get { return BindingContext as SignInViewModel; } }
		protected Label ActivityLabel;
		protected CommandListViewNoTint listView;

		public void ShowBusyMessage(bool show = true)
		{
			ActivityLabel.IsVisible = show;
			listView.IsVisible = !show;
		}

		protected CommandListItem MakeSocialButton(int i, string option)
		{
			CommandListItem cli = null;

			// Only index 0 produces a row; any later provider gets null, which the caller skips.
			// "azuread" and "saml" share one image, and unknown names fall back to signin.png.
			string text = (i == 0) ? "Student or Staff Account" : "";
			if (text != "")
			{
				cli = new CommandListItem { 
					Title = System.Web.HttpUtility.HtmlDecode(text),
	                Subtitle = System.Web.HttpUtility.HtmlDecode((i == 0) ? "@school.example" : ""),
					Url = CommandListView.URL_IGNORE
				};

				if (option == "google") 		{ cli.ImageSource = "googleplus.png"; }
				else if (option == "azuread" || 
				         option == "saml") 		{ cli.ImageSource = "office365.png"; }
				else 							{ cli.ImageSource = "signin.png"; }
			}

			return cli;
		}

		public SignInOptionView() 
			: base()
		{
			BindingContext = new SignInViewModel();

			Title = App.MakeTitle(Config.SIGNIN_LBL);
			IconImageSource = "signin.png";

			var lws = new LayoutWithStatus();

			var list = new List<CommandListItem>();

			// STANDARD SIGN-IN
			list.Add(new CommandListItem { Title = System.Web.HttpUtility.HtmlDecode("Parent/Other Account"), Subtitle = System.Web.HttpUtility.HtmlDecode("Parent/Other"), Url = "/signin", ImageSource = "signin.png" });

			// The provider string holds one name, so the loop makes one social row; Insert at
			// Count appends it.
			var soc = "google".Split(',');
			for (int i=0; i < soc.Length; i++)
			{
				var cli = MakeSocialButton(i, soc[i]);
				if (cli != null) { list.Insert(list.Count, cli); }
			}

			listView = new CommandListViewNoTint
			{
                RowHeight = (int)CommandListCell.GetRowHeight(),
				ItemsSource = list
			};

			lws.Children.Add(listView);
			lws.CompleteSetup();
			lws.SetStatus("");

			ActivityLabel = new Label
			{
				Text = "Signing In...",
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				TextColor = Color.Gray,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};
			// The label is added over the whole view and then hidden at once, so the list shows
			// first.
			lws.AddFullView(ActivityLabel);
			ShowBusyMessage(false);

			Content = lws;

			// The provider is recovered from the image name: "office365" gives "azuread", "google"
			// gives "google", anything else an empty option, so a "saml" row signs in as
			// "azuread". An empty error string means success, and rows with a real Url are ignored
			// here.
			listView.ItemTappedHandled += async (object sender, ItemTappedEventArgs args) =>
			{
				var item = args.Item as CommandListItem;
				if (item.Url == CommandListView.URL_IGNORE)
				{
					var vm = new SocialSigninService();
					var option = "";
					if (item.ImageSource.Contains("office365")) { option = "azuread"; }
					else if (item.ImageSource.Contains("google")) { option = "google"; }

					ShowBusyMessage();
					var error = await vm.SignIn(option);
					ShowBusyMessage(false);
					if (error != "")
						await DisplayAlert(SharedResources.AppResources.SignIn, error, "OK");
				}
			};
		}

		/// <summary>
		/// Uses the same provider choice and busy handling as the ItemTappedHandled lambda in the
		/// constructor.
		/// </summary>
		private async void OnItemTapped(object sender, ItemTappedEventArgs args)
		{
			var item = args.Item as CommandListItem;
			if (item.Url == CommandListView.URL_IGNORE)
			{
				var vm = new SocialSigninService();
				var option = "";
				if (item.ImageSource.Contains("office365")) { option = "azuread"; }
				else if (item.ImageSource.Contains("google")) { option = "google"; }

				ShowBusyMessage();
				var error = await vm.SignIn(option);
				ShowBusyMessage(false);
				if (error != "")
					await DisplayAlert(SharedResources.AppResources.SignIn, error, "OK");
			}
		}
	}
}
