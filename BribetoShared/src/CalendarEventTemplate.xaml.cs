/*
 * Code-behind for a calendar event view that opens a details page for the tapped activity, logging
 * instead of throwing on failure.
 */
using System;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public partial class CalendarEventTemplate : ContentView
    {
        public CalendarEventTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A parameter that is not an ActivityModel makes the Sid check throw, which the catch
        /// below only logs.
        /// </summary>
        public void Event_Tapped(object sender, EventArgs e)
        {
            try
            {
                var model = ((TappedEventArgs)e).Parameter as ActivityModel;

                if (model.Sid >= 0)
                {
                    // The push is not awaited, so the handler returns before navigation finishes.
                    TaskUtilities.FireAndForgetSafeAsync(App.Navigation.PushAsync(new ActivityDetailsView(model)), null);
                }
                else
                {
                    Console.WriteLine("OpenUserActivityView no longer implemented");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CalendarEvent Tapped: {ex.Message}");
            }
        }
    }
}
