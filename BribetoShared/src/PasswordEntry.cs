/*
 * A ClearableEntry preset for password input: masked text, the default keyboard and top-aligned
 * placement.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class PasswordEntry : ClearableEntry
    {
        public PasswordEntry()
        {
            Keyboard = Keyboard.Default;
            IsPassword = true;
            VerticalOptions = LayoutOptions.Start;
        }
    }
}
