/*
 * List cells that show an icon to the left of a title line and a subtitle line. The icon is an
 * image of the type parameter, which is bound to "ImageSource"; the lines are bound to
 * "TitleFixed" and "SubtitleFixed". CommandListCell uses a tinted image coloured with the icon
 * colour, CommandListCellNoTint uses a plain image, and HelpListCell reuses the tinted cell
 * unchanged. Row height grows with the app font scale.
 */
using System;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class CommandListCell : CommandListCellGeneric<TintedImage>
    {
        public CommandListCell() : base()
        {
            // The generic base constructor has already created the image, so the tint can be set
            // on it here.
            this.image.TintColor = Config.COLOR_ICON;
        }
    }
    public class CommandListCellNoTint : CommandListCellGeneric<Image>
    {
        public CommandListCellNoTint() : base()
        {
        }
    }
    public class CommandListCellGeneric<ImageT> : ViewCell where ImageT : Image
    {
        protected ImageT image;

        /// <summary>
        /// Used as the width of the icon column, which keeps the icon area square with the row; for
        /// example, a FontScale of 1.5 gives 56 × 1.5 = 84.
        /// </summary>
        public static float GetRowHeight() { return 56.0f * App.FontScale; }

        public CommandListCellGeneric() : base()
        {
            var grid = new Grid();
            grid.RowSpacing = 0;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(GetRowHeight(), GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Built by reflection so one layout serves both image types; ImageT must therefore
            // have a public parameterless constructor.
            image = (ImageT)Activator.CreateInstance(typeof(ImageT));
            image.Aspect = Aspect.AspectFit;
            image.HorizontalOptions = LayoutOptions.CenterAndExpand;
            image.VerticalOptions = LayoutOptions.CenterAndExpand;
            image.Margin = new Thickness(4, 4, 4, 4);
            image.SetBinding(Image.SourceProperty, new Binding("ImageSource"));
            // Arguments are left, right, top, bottom: the image fills column 0 and spans both
            // rows, so it sits beside both text lines.
            grid.Children.Add(image, 0, 1, 0, 2);

            var topLabel = new Label();
            topLabel.VerticalOptions = LayoutOptions.Start;
            topLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            topLabel.Padding = new Thickness(0, 4, 0, 0);
            topLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            topLabel.LineBreakMode = LineBreakMode.TailTruncation;
            topLabel.TextColor = Config.COLOR_THEME;
            topLabel.SetBinding(Label.TextProperty, "TitleFixed");
            // Column 1, row 0: the title line sits to the right of the icon, and long text is cut
            // off with an ellipsis.
            grid.Children.Add(topLabel, 1, 0);

            var titleLabel = new Label();
            titleLabel.VerticalOptions = LayoutOptions.Start;
            titleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            titleLabel.Padding = new Thickness(0, 0, 0, 4);
            titleLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
            titleLabel.TextColor = Config.COLOR_SUBTITLE;
            titleLabel.SetBinding(Label.TextProperty, "SubtitleFixed");
            grid.Children.Add(titleLabel, 1, 1);

            this.View = grid;
        }
    }
    public class HelpListCell : CommandListCell
    {
        public HelpListCell() : base()
        {
        }
    }
}
