/*
 * Builds the header row for a grouped entry list: a fixed-height bar in the theme color holding a
 * bold white label. The label binds to the group's Key through UserEntryHeaderNameConverter, so
 * status numbers appear as section titles.
 */
using Xamarin.Forms;
using ReactiveUI;

namespace Bribeto.Shared
{
    public class UserEntryListHeaderCell : ViewCell
    {
        public UserEntryListHeaderCell()
        {
            Height = 30;
            var label = new Label {
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
            };
            // One-way, because the header only shows the key and never writes it back.
            label.SetBinding(Label.TextProperty, new Binding("Key", BindingMode.OneWay, new UserEntryHeaderNameConverter()));
            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Config.COLOR_THEME,
                Padding = new Thickness(5),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    label,
                }
            };
            View = stackLayout;
        }
    }
}
