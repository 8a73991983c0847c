/*
 * Describes one menu entry by id, title and image source, with its menu type defaulting to Msg.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
	public class HomeMenuItem : BaseModel
	{
		public HomeMenuItem()
		{
			MenuType = MenuType.Msg;
		}

		public int Id { get; set; }
		public string Title { get; set; }
		public string ImageSource { get; set; }
		public MenuType MenuType { get; set; }
	}
}
