/*
 * Group header cell for grouped lists. It shows the group's "Key" in a small label on a white
 * background. The header is taller on iOS (48) than on other platforms (30), and both heights are
 * scaled by the app font scale.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class ListHeaderCell : ViewCell
    {
        public ListHeaderCell()
        {
            // For example, a FontScale of 1.25 gives 60 on iOS and 37.5 elsewhere.
            Height = ((Device.RuntimePlatform == Device.iOS) ? 48.0f : 30.0f) * App.FontScale;

            var container = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Padding = 5,
                Orientation=StackOrientation.Horizontal
            };
            var nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Config.COLOR_TEXT_LISTHDR,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            nameLabel.SetBinding(Label.TextProperty, "Key");
            container.Children.Add(nameLabel);
            
            View = container;
        }
    }
}
