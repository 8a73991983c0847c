/*
 * Builds a fixed settings menu of four command rows, each with a title, subtitle, icon and Url,
 * and shows them in a list placed inside a status layout.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using ReactiveUI;
using ReactiveUI.XamForms;

namespace Bribeto.Shared
{
	public class SettingsView : BaseView
	{
		public SettingsView() 
			: base()
		{
			this.Title = Config.SETTINGS_LBL;

			var list = new List<CommandListItem>();

			CommandListItem cli;
			// The rows appear in the order they are added here, because the list itself is used as
			// the ItemsSource.
			cli = new CommandListItem { Title = "Account Settings", Subtitle = "Email, Language", ImageSource = "settings_blk.png", Url = "/u/" };
			list.Add(cli);

			cli = new CommandListItem { Title = "Device Settings", Subtitle = "Push Notifications", ImageSource = "settings_blk.png", Url = "/settings_cal/" };
			list.Add(cli);

			cli = new CommandListItem { Title = App.Xlate("Schools"), Subtitle = string.Format("Subscribe to your {0}.", "schools"), ImageSource = "classes.png", Url = "/subscr_1/" };
			list.Add(cli);
			
			cli = new CommandListItem { Title = App.Xlate("Groups"), Subtitle = string.Format("Subscribe to your {0}.", Config.FACILITIES2_TXT), ImageSource = "groups.png", Url = "/subscr_2/" };
			list.Add(cli);

			// Row height comes from CommandListCell, so every row has the same fixed height.
			var listView = new CommandListView
			{
				RowHeight = (int)CommandListCell.GetRowHeight(),
				ItemsSource = list
			};

			var lws = new LayoutWithStatus();
			lws.Children.Add(listView);

			Content = lws;
		}
	}
}
