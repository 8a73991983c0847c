/*
 * Builds a form row that shows a text label followed by one replaceable input view, laid out
 * horizontally, with vertical padding only on iOS.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;

namespace Bribeto.Shared {
	public class PickerCell : ViewCell {
		Label _label { get; set; }
		View _picker { get; set; }
		StackLayout _layout { get; set; }

		internal string Label {
			get { return _label?.Text; }
			set { _label.Text = value; }
		}

		internal View Picker {
			// A new picker first replaces any previous one, so the row holds at most one input
			// after the label. The new view is stretched to fill the space beside the label.
			set {
				if (_picker != null) {
					_layout.Children.Remove (_picker);
				}

				_picker = value;
				_picker.HorizontalOptions = LayoutOptions.FillAndExpand;
				_picker.VerticalOptions = LayoutOptions.FillAndExpand;
				_layout.Children.Add (_picker);
			}
		}

		internal PickerCell () {
			_label = new Label {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};

			_layout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (8, Device.RuntimePlatform == "iOS" ? 8 : 0),
				Children = {
					_label,
				}
			};

			View = _layout;
		}
	}
}
