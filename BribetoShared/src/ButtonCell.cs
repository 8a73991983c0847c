/*
 * Puts one button in a table cell, sized to fill the cell with horizontal padding, and attaches
 * the caller's click handler when the cell is built.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;

namespace Bribeto.Shared {
	public class ButtonCell : ViewCell {
		protected Button Button;

		public ButtonCell (string label, EventHandler onClicked) {
			Button = new Button { Text = label };
			Button.HorizontalOptions = Button.VerticalOptions = LayoutOptions.FillAndExpand;
			Button.Padding = new Thickness (15, 0);
			Button.Clicked += onClicked;
			
			StackLayout cellLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				Children = {
					Button,
				}
			};

			View = cellLayout;
		}

		/// <summary>
		/// Gives callers the built button so they can change it after the cell is created.
		/// </summary>
		public Button ButtonControl => Button;
	}
}
