// Stand-ins for Plugin.CrossPlatformTintedImage, ModernHttpClient's NativeCookieHandler and
// ReactiveUI.XamForms' ReactiveSwitchCell: the members the app uses.
using ReactiveUI;
using Xamarin.Forms;

namespace Plugin.CrossPlatformTintedImage.Abstractions
{
    public class TintedImage : Image
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedImage), Color.Transparent);

        /// <summary>
        /// TintColor is only stored here, and nothing tints the image, whereas the plugin's
        /// platform renderers apply the tint.
        /// </summary>
        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }
    }
}

namespace ModernHttpClient
{
    public class NativeCookieHandler
    {
    }
}

namespace ReactiveUI.XamForms
{
    public class ReactiveSwitchCell<TViewModel> : SwitchCell, IViewFor<TViewModel>
        where TViewModel : class
    {
        public TViewModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (TViewModel)value; }
        }
    }
}
