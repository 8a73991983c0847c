/*
 * A table cell whose single button fills its row and opens this app's page in the device's system
 * settings; the button is exposed so callers can change it after construction.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
	public class AppSettingsButtonCell : ViewCell
	{
		Button _button;

		public AppSettingsButtonCell()
		{
			_button = new Button()
			{
				Text = "Push Notifications",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(15, 0)
			};

			// The cell stores no setting itself; Xamarin.Essentials hands off to the platform
			// settings app.
			_button.Clicked += (sender, args) => Xamarin.Essentials.AppInfo.ShowSettingsUI();

			var container = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Children =
				{
					_button
				}
			};

			View = container;
		}

		public Button ButtonControl => _button;

	}
}
