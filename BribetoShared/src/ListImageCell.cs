/*
 * List cell that shows a fixed 48 by 48 tinted icon bound to "ImageSource" next to a title bound
 * to "Title". The title uses the theme colour at 18 points and wraps onto more lines instead of
 * being cut off.
 */
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class ListImageCell : ViewCell
    {
        public ListImageCell() : base()
        {
            // The tint colours the icon with the shared icon colour, so one set of images can
            // match the theme.
            TintedImage image = new TintedImage { TintColor = Config.COLOR_ICON };
            image.HeightRequest = 48;
            image.WidthRequest = 48;
            image.Aspect = Aspect.AspectFit;
            image.HorizontalOptions = LayoutOptions.Center;
            image.VerticalOptions = LayoutOptions.Center;
            image.Margin = new Thickness(4, 4, 4, 4);
            image.SetBinding(Image.SourceProperty, "ImageSource");

            var label = new Label
            {
                FontSize = 18,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Config.COLOR_THEME
            };
            label.SetBinding(Label.TextProperty, "Title");
            var textStackLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true,
                Children = { label }
            };

            // Icon and text sit side by side; both stacks clip to their bounds, so long content
            // cannot draw outside the cell.
            var mainLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                IsClippedToBounds = true,
                Children = { image, textStackLayout }
            };
            View = mainLayout;
        }
    }
}
