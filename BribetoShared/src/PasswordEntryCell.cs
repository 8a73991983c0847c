/*
 * A table cell that shows a label beside a masked Entry in a horizontal stack, padded 10 on the
 * left and right. The Entry is exposed through PasswordEntry so callers can read what was typed.
 */
using Xamarin.Forms;
namespace Bribeto.Shared
{
    public class PasswordEntryCell : ViewCell
    {
        public Entry PasswordEntry
        {
            get;
            set;
        }

        public PasswordEntryCell(string strLabel, string strPlaceholder)
        {
            var lblText = new Label() { Text = strLabel };

            Entry entPassword = new Entry()
            {
                Placeholder = strPlaceholder,
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            this.PasswordEntry = entPassword;

            StackLayout stkLayout = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        lblText,
                        entPassword
                    }
            };

            this.View = stkLayout;
        }
    }
}
