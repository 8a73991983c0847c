/*
 * Tests of the Calendar tab's Agenda and Month views and the event detail page, driven through
 * AppFixture commands while signed out, plus a direct check of how ActivityManager groups and
 * orders activities. The served activities are expected to hold a Spring Concert at 18:30 today
 * and a holiday three days from today. The grouping test swaps Settings.ActivityList for its own
 * JSON and loads the served list again at the end.
 */
using System;
using System.Linq;
using Bribeto.Shared;
using Xunit;

namespace Bribeto.Tests
{
    [Collection("app")]
    public class CalendarTests
    {
        readonly AppFixture _app;

        public CalendarTests(AppFixture app)
        {
            _app = app;
            _app.SignOut();
        }

        [Fact]
        public void AgendaListsTheActivitiesByDay()
        {
            _app.Do("tab Calendar");
            var screen = _app.Do("tab Agenda");
            // The expected header uses the same format pattern in the current culture, so month
            // and weekday names match whatever culture the run uses.
            Assert.Contains($"-- {DateTime.Today:MMMM d, yyyy | dddd} --", screen);
            Assert.Contains("Spring Concert", screen);
            Assert.Contains("No School - Holiday", screen);
            Assert.DoesNotContain("Fractions Quiz", screen);
        }

        [Fact]
        public void MonthShowsTheSelectedDaysEvents()
        {
            _app.Do("tab Calendar");
            var screen = _app.Do("tab Month");
            Assert.Contains($"{DateTime.Today:MMMM} {DateTime.Today.Year}", screen);
            Assert.Contains($"[{DateTime.Today.Day}•]", screen);
            Assert.Contains("18:30: Spring Concert", screen);

            var holiday = DateTime.Today.AddDays(3);
            // When today plus three days falls in the next month (for example the 29th of a 30-day
            // month gives the 2nd), the view is moved one month forward first.
            if (holiday.Month != DateTime.Today.Month)
            {
                _app.Do("tap →");
            }
            screen = _app.Do($"tap {holiday.Day}•");
            Assert.Contains("No School - Holiday", screen);
            Assert.Contains("== Month ==", _app.Do("tab Month"));
            // Opening Month last leaves tab index 1 stored under last_tab_cal.
            Assert.Equal(1, Xamarin.Essentials.Preferences.Get("last_tab_cal", 0));
        }

        [Fact]
        public void DetailsShowTheEventAndShareIt()
        {
            _app.Do("tab Calendar");
            _app.Do("tab Agenda");
            var screen = _app.Do("tap 18:30: Spring Concert");
            Assert.Contains("Spring Concert", screen);
            Assert.Contains("Location: Main Hall", screen);
            Assert.Contains("Bring the whole family.", screen);
            Assert.Contains("ALERT Map:", _app.Do("tap Map"));
            _app.Do("answer OK");
            _app.Do("tap Share");
            _app.Do("back");

            screen = _app.Do("tap No School - Holiday");
            Assert.Contains("All Day", screen);
            Assert.Contains("ALERT Map: No location has been specified for this event.", _app.Do("tap Map"));
            _app.Do("answer OK");
            Assert.DoesNotContain("Unable to share", _app.Do("tap Share"));
        }

        [Fact]
        public void ActivitiesAreGroupedByDayInTimeOrder()
        {
            var day = DateTime.Today.ToString("yyyy-MM-dd");
            var served = Settings.ActivityList;
            // Three activities today, out of time order and one with no start time, plus one on a
            // far later day, so two day groups are expected.
            Settings.ActivityList = "[" +
                $"{{\"sid\":1,\"date\":\"{day}\",\"start24\":\"14:00\",\"name\":\"Late\"}}," +
                $"{{\"sid\":2,\"date\":\"{day}\",\"start24\":\"08:00\",\"name\":\"Early\"}}," +
                $"{{\"sid\":3,\"date\":\"{day}\",\"name\":\"All day\"}}," +
                "{\"sid\":4,\"date\":\"2030-01-02\",\"name\":\"Later day\"}]";
            var manager = ActivityManager.Instance;
            _app.OnMain(() => manager.GetActivityItemsAsync()).Wait();

            var groups = _app.OnMain(() => manager.Cast<Grouping<string, ActivityModel>>().ToList());
            Assert.Equal(2, groups.Count);
            // Within a day the untimed activity comes first, then the rest by start time: 08:00
            // before 14:00.
            Assert.Equal(new[] { "All day", "Early", "Late" }, groups[0].Select(a => a.Name));
            Assert.Equal(3, ((System.Collections.ICollection)manager.TargetList2[DateTime.Today]).Count);
            // ListText is the start time in the current culture's short time format, then a colon
            // and the name.
            Assert.Equal($"{new DateTime(2000, 1, 1, 14, 0, 0):t}: Late", groups[0].Last().ListText);

            // Restores the served list and reloads it, so later tests see the usual activities
            // again.
            Settings.ActivityList = served;
            _app.OnMain(() => manager.GetActivityItemsAsync()).Wait();
        }
    }
}
