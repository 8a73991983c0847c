/*
 * Defines a list cell showing a label beside a destination picker, in a horizontal row with
 * 16-unit side padding. It holds its HallPassViewModel in a bindable property so ReactiveUI
 * bindings can reach it.
 */
using ReactiveUI;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class ReactivePickerCell : ViewCell, IViewFor<HallPassViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, so the view model can come from a Xamarin.Forms binding as
        /// well as direct assignment.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
        BindableProperty.Create(nameof(ViewModel), typeof(HallPassViewModel), typeof(HallPassViewModel), default(HallPassViewModel),
            BindingMode.OneWay);


        protected Picker picker { get; set; }

        protected Label label { get; set; }

        public ReactivePickerCell()
        {
            picker = new Picker
            {
                Title = "Choose Destination",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            }
            ;

            label = new Label();

            var mainContents = new StackLayout()
            {
                Padding = new Thickness(16, 0),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    label,
                    picker
                }
            };

            View = mainContents;
        }


        /// <summary>
        /// Read-only access so owners can fill the items and bind the selection; the label's text
        /// is never set here.
        /// </summary>
        public Picker Picker => picker;

        public HallPassViewModel ViewModel
        {
            get => (HallPassViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Null passes through; any other non-HallPassViewModel value throws
            // InvalidCastException.
            set => ViewModel = (HallPassViewModel)value;
        }
    }
}
