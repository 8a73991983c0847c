/*
 * Builds list rows in code, each made of labels and images whose content comes from string-named
 * bindings on the row's item. The message rows share one layout built in MsgListCell's
 * constructor. Subclasses either swap the icon image through the virtual CreateIcon, or wrap that
 * finished View with an attachment image underneath. Because bindings are by name, a renamed
 * property on the bound item leaves its label empty instead of failing to build.
 */
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    /// <summary>
    /// Message row: the message's icon, then its title, date and text.
    /// </summary>
    public class MsgListCell : ViewCell
    {
        public MsgListCell()
        {
            var title = new Label { FontAttributes = FontAttributes.Bold, TextColor = Config.COLOR_THEME };
            title.SetBinding(Label.TextProperty, "Title");
            var date = new Label { FontSize = 12, TextColor = Config.COLOR_SUBTITLE };
            date.SetBinding(Label.TextProperty, "PublishDate");
            var text = new Label { FontSize = 14, MaxLines = 3, LineBreakMode = LineBreakMode.TailTruncation };
            text.SetBinding(Label.TextProperty, "TextForList");

            var icon = CreateIcon();
            icon.WidthRequest = 32;
            icon.HeightRequest = 32;
            icon.VerticalOptions = LayoutOptions.Start;
            // The bound Icon value gets ".png" appended to form the image file name, so "news"
            // becomes "news.png".
            icon.SetBinding(Image.SourceProperty, "Icon", stringFormat: "{0}.png");

            View = new StackLayout
            {
                Padding = new Thickness(8, 4),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    icon,
                    new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { title, date, text } }
                }
            };
        }

        /// <summary>
        /// Called from MsgListCell's constructor, so an override runs before the subclass
        /// constructor body and cannot rely on anything that body sets up.
        /// </summary>
        protected virtual Image CreateIcon() => new Image();
    }

    public class TintedIconMsgListCell : MsgListCell
    {
        /// <summary>
        /// Swaps the plain icon for a tinted one in the configured icon colour; the rest of the row
        /// is unchanged.
        /// </summary>
        protected override Image CreateIcon() => new TintedImage { TintColor = Config.COLOR_ICON };
    }

    /// <summary>
    /// Message row followed by its first image attachment.
    /// </summary>
    public class ImageMsgListCell : MsgListCell
    {
        public ImageMsgListCell()
        {
            var image = new Image { Aspect = Aspect.AspectFit, HeightRequest = 120 };
            image.SetBinding(Image.SourceProperty, "AttachmentSource");
            // The base constructor has already assigned View, so reading it here picks up the
            // finished message row. The row then sits above the image in a new stack, and that
            // stack becomes the cell's View.
            View = new StackLayout { Spacing = 0, Children = { View, image } };
        }
    }

    /// <summary>
    /// Message row followed by its first image attachment across the whole width.
    /// </summary>
    public class WideImageMsgListCell : MsgListCell
    {
        public WideImageMsgListCell()
        {
            var image = new Image { Aspect = Aspect.AspectFill, HorizontalOptions = LayoutOptions.FillAndExpand };
            image.SetBinding(Image.SourceProperty, "AttachmentSource");
            // The width fills the row and the height comes from the item's ScaledAttachmentHeight.
            // AspectFill then crops the image to that box rather than letterboxing it.
            image.SetBinding(VisualElement.HeightRequestProperty, "ScaledAttachmentHeight");
            View = new StackLayout { Spacing = 0, Children = { View, image } };
        }
    }

    /// <summary>
    /// Calendar row: the time and name, and the class or group it belongs to.
    /// </summary>
    public class ActivityListCell : ViewCell
    {
        public ActivityListCell()
        {
            var text = new Label { FontSize = 16 };
            text.SetBinding(Label.TextProperty, "ListText");
            // The text colour is bound as well as the text, so each item decides how its own row
            // is coloured.
            text.SetBinding(Label.TextColorProperty, "ListTextColor");
            var facility = new Label { FontSize = 12, TextColor = Config.COLOR_SUBTITLE };
            facility.SetBinding(Label.TextProperty, "ListFacilityName");
            View = new StackLayout { Spacing = 0, Padding = new Thickness(12, 4), Children = { text, facility } };
        }
    }

    /// <summary>
    /// Assignment or note row: its name, class and due date.
    /// </summary>
    public class ListUserEntryCell : ViewCell
    {
        public ListUserEntryCell()
        {
            var name = new Label { FontSize = 16 };
            name.SetBinding(Label.TextProperty, "Name");
            var facility = new Label { FontSize = 12, TextColor = Config.COLOR_SUBTITLE };
            facility.SetBinding(Label.TextProperty, "FacilityName");
            var due = new Label { FontSize = 12 };
            due.SetBinding(Label.TextProperty, "FmtDueDate");
            // The due-date label takes its colour from the item's DueDateColor, so each entry sets
            // the colour of its own due date.
            due.SetBinding(Label.TextColorProperty, "DueDateColor");
            View = new StackLayout { Spacing = 0, Padding = new Thickness(12, 4), Children = { name, facility, due } };
        }
    }
}
