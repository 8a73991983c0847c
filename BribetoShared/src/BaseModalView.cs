/*
 * Declares a modal page type that adds nothing to BaseView.
 */
using Xamarin.Forms;
using ReactiveUI;

namespace Bribeto.Shared
{
	public class BaseModalView : BaseView
	{
		public BaseModalView ()
		{
		}
	}
}
