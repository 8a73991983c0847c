/*
 * Navigation page whose bar background and title text colours are set from shared colour constants
 * by both constructors, through the common Init call.
 */
namespace Bribeto.Shared
{
    using Xamarin.Forms;

    public class BrandedNavigationPage : NavigationPage
    {
        public BrandedNavigationPage(Page root)
            : base(root)
        {
            Init();
        }

        public BrandedNavigationPage()
		: base()
        {
            Init();
        }

        private void Init()
        {
            this.BarBackgroundColor = Config.COLOR_BASE;
            this.BarTextColor = Config.COLOR_TEXT_TITLEBAR;
        }

    }
}
