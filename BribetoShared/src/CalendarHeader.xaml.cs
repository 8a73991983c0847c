/*
 * Xamarin.Forms content view whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bribeto.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarHeader : ContentView
    {
        public CalendarHeader()
        {
            // Builds the XAML-defined children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
