/*
 * Defines a Label preset with bold gray text at the platform's medium named font size.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class FieldLabel : Label
    {
        public FieldLabel()
            : base()
        {
            TextColor = Color.Gray;
            FontAttributes = FontAttributes.Bold;
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
        }
    }
}
