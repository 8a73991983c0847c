/*
 * Bindable switch parts for list rows. CustomSwitch adds two string properties, TextOn and
 * TextOff, which default to "Yes" and "No" and bind two-way. CustomSwitchCell lays out two text
 * lines, a switch and a busy spinner in an AbsoluteLayout. The switch is bound two-way to
 * "Subscribed". While the row's "IsBusy" is true, the switch is disabled and the spinner is shown
 * and running.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class CustomSwitch : Switch
    {
        public CustomSwitch() : base() { }

        public static readonly BindableProperty TextOnProperty = BindableProperty.Create("TextOn", typeof(string), typeof(CustomSwitch), "Yes", BindingMode.TwoWay);
        public string TextOn { set { SetValue(TextOnProperty, value); } get { return (string)GetValue(TextOnProperty); } }

        public static readonly BindableProperty TextOffProperty = BindableProperty.Create("TextOff", typeof(string), typeof(CustomSwitch), "No", BindingMode.TwoWay);
        public string TextOff { set { SetValue(TextOffProperty, value); } get { return (string)GetValue(TextOffProperty); } }
    }

    public class CustomSwitchCell : ViewCell
    {
        public CustomSwitchCell() : base()
        {
            // Row height follows the font scale; for example, a FontScale of 1.2 gives 50 × 1.2 =
            // 60.
            Height = 50.0f * App.FontScale;
            var absoluteLayout = new AbsoluteLayout
            {
                Padding = 5
            };

            var subscriberName = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black
            };
            subscriberName.SetBinding(Label.TextProperty, "NameLine1");
            AbsoluteLayout.SetLayoutFlags(subscriberName,
                AbsoluteLayoutFlags.All);
            // With All flags the rectangle is proportional: x 0, y 0, 85% of the width and half
            // the height, so the first line sits top-left and leaves room for the switch on the
            // right.
            AbsoluteLayout.SetLayoutBounds(subscriberName, new Rectangle(0, 0, 0.85, 0.5));
            absoluteLayout.Children.Add(subscriberName);

            var subscriberPhoneNumber = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.FromHex("888888")
            };
            subscriberPhoneNumber.SetBinding(Label.TextProperty, "NameLine2");
            AbsoluteLayout.SetLayoutFlags(subscriberPhoneNumber,
                AbsoluteLayoutFlags.All);
            // A y of 1 with a height of 0.5 puts this line in the bottom half, directly under the
            // first line.
            AbsoluteLayout.SetLayoutBounds(subscriberPhoneNumber, new Rectangle(0, 1, 0.85, 0.5));
            absoluteLayout.Children.Add(subscriberPhoneNumber);

            var switchView = new Switch();
            switchView.SetBinding(Switch.IsToggledProperty, "Subscribed");
            // The negating converter enables the switch only when IsBusy is false, so the value
            // cannot be toggled while a change is in progress.
            switchView.SetBinding(Switch.IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, new NegateBooleanConverter()));
            AbsoluteLayout.SetLayoutFlags(switchView, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(switchView,
                new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            absoluteLayout.Children.Add(switchView);

            var ai = new ActivityIndicator { Color = Config.COLOR_THEME, IsEnabled = true };
            AbsoluteLayout.SetLayoutFlags(ai, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(ai,
                new Rectangle(.9, .3, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            absoluteLayout.Children.Add(ai);
            ai.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            ai.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            View = absoluteLayout;
        }
    }
}
