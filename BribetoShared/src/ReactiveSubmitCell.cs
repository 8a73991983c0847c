/*
 * Defines a list cell with one Submit button pushed to the right edge, exposing the button, its
 * caption and a bindable HallPassViewModel so owners can connect the button to view model actions.
 */
using System.Linq.Expressions;
using ReactiveUI;
using Xamarin.Forms;
using ReactiveUI.XamForms;
using System.Reactive.Linq;

namespace Bribeto.Shared
{
    public class ReactiveSubmitCell : ViewCell, IViewFor<HallPassViewModel>
    {



        /// <summary>
        /// Public so owners can attach Clicked handlers or a command directly.
        /// </summary>
        public Button button;


        public static readonly BindableProperty ViewModelProperty =
         BindableProperty.Create(nameof(ViewModel), typeof(HallPassViewModel), typeof(HallPassViewModel), default(HallPassViewModel),
             BindingMode.OneWay);

        public ReactiveSubmitCell()
        {
            button = new Button();
            button.Text = "Submit";
            button.VerticalOptions = LayoutOptions.Center;

            // Empty label that takes all spare width with FillAndExpand, which pushes the button
            // to the right edge.
            var spacer = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            var mainContents = new StackLayout()
            {
                Padding = new Thickness(10, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    spacer,
                    button
                }
            };

            View = mainContents;

        }


        /// <summary>
        /// Proxies the button's caption, so setting it replaces Submit.
        /// </summary>
        public string Text
        {
            get { return button.Text; }
            set { this.button.Text = value; }
        }

        public HallPassViewModel ViewModel
        {
            get => (HallPassViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Null is accepted; any value that is not a HallPassViewModel throws
            // InvalidCastException.
            set => ViewModel = (HallPassViewModel)value;
        }

    }


}
