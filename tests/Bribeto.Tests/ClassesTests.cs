/*
 * Tests of following and unfollowing classes and groups, the class detail page, and how facilities
 * are split between the Classes and Groups lists. The constructor signs in as the parent before
 * each test. Stored counts rows in the local FacilityModel table, so a followed facility is
 * expected to have exactly one row and an unfollowed one none.
 */
using System.Linq;
using Bribeto.Shared;
using Xunit;

namespace Bribeto.Tests
{
    [Collection("app")]
    public class ClassesTests
    {
        readonly AppFixture _app;

        public ClassesTests(AppFixture app)
        {
            _app = app;
            _app.SignIn("parent@home.example", "parent123");
        }

        bool Stored(long id) => _app.OnMain(() => App.DbConnection.Table<FacilityModel>().Where(f => f.Id == id).CountAsync().Result) == 1;

        [Fact]
        public void FollowAndUnfollowAClass()
        {
            _app.Do("tab Classes");
            Assert.Contains("Art 9", _app.Do("tap subscribe"));
            _app.Do("type Search = art");
            // Toggling on stores the facility locally straight away; 3003 is the id the test
            // expects for Art 9.
            Assert.Contains("(on)", _app.Do("toggle Art 9"));
            Assert.True(Stored(3003));
            Assert.Contains("Art 9", _app.Do("back"));
            Assert.Contains("Art Gallery", _app.Do("tap Art 9"));
            _app.Do("back");

            // The second toggle unfollows, which removes Art 9 from the list and its row from the
            // table.
            _app.Do("tap subscribe");
            _app.Do("toggle Art 9");
            Assert.DoesNotContain("Art 9", _app.Do("back"));
            Assert.False(Stored(3003));
        }

        [Fact]
        public void AGroupThatRefusesShowsTheServersAlert()
        {
            _app.Do("tab Groups");
            // The first visit to the subscribe page is closed before the second, so two pages
            // could receive the failure.
            _app.Do("tap subscribe");
            _app.Do("back");
            _app.Do("tap subscribe");
            var screen = "";
            // Printed captures the console output written during the toggle, where the handler's
            // log line appears.
            var printed = AppFixture.Printed(() => screen = _app.Do("toggle Soccer Team"));
            Assert.Contains("ALERT Subscribe/Unsubscribe: This group is not open to new followers.", screen);
            Assert.False(Stored(5001));
            // Only the open page closes itself, not the one closed before.
            Assert.Single(printed.Split('\n'), line => line.Contains("SubscribeFailEventHandler"));
        }

        [Fact]
        public void DetailsShowTheClassesLinksAndMessages()
        {
            _app.Do("tab Classes");
            var screen = _app.Do("tap Grade 5 Science");
            Assert.Contains("== Grade 5 Science ==", screen);
            Assert.Contains("Science Lab Notes", screen);
            Assert.Contains("Our class volcano.", screen);
            Assert.DoesNotContain("School is closed on Monday", screen);
        }

        [Fact]
        public void ClassesAndGroupsSplitByCategory()
        {
            // Expected split: Classes, Schools and "Grade 5" go to Classes; Clubs and lowercase
            // "classes" go to Groups, so the category match is case-sensitive; the District entry
            // with id 196423 appears in neither list.
            var facilities = new[]
            {
                new FacilityModel { Id = 196423, Category = "District", Name = "Everyone" },
                new FacilityModel { Id = 1, Category = "Classes", Name = "Math", ZipCode = "2" },
                new FacilityModel { Id = 2, Category = "Schools", Name = "High", ZipCode = "1" },
                new FacilityModel { Id = 3, Category = "Grade 5", Name = "Fifth" },
                new FacilityModel { Id = 4, Category = "Clubs", Name = "Chess" },
                new FacilityModel { Id = 5, Category = "classes", Name = "Lowercase" }
            };
            var classes = new ClassesProxyList();
            var groups = new GroupsProxyList();
            // Both lists are filled on the main thread; their grouped contents are read afterward.
            _app.OnMain(() =>
            {
                classes.SetCollection(facilities);
                groups.SetCollection(facilities);
            });

            var classNames = classes.Cast<Grouping<string, FacilityModel>>().SelectMany(g => g).Select(f => f.Name).ToList();
            var groupNames = groups.Cast<Grouping<string, FacilityModel>>().SelectMany(g => g).Select(f => f.Name).ToList();
            Assert.Equal(new[] { "Fifth", "High", "Math" }, classNames.OrderBy(n => n));
            Assert.Equal(new[] { "Chess", "Lowercase" }, groupNames.OrderBy(n => n));
        }
    }
}
