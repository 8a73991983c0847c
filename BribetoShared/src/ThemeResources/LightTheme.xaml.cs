/*
 * Code-behind for a XAML resource dictionary; InitializeComponent loads its resources.
 */
using Xamarin.Forms;



namespace Bribeto.Shared.ThemeResources
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
