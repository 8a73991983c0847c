/*
 * Covers the Help area with the user signed out: FAQ navigation, feedback validation and sending,
 * staff contacts grouped by tag, and InfoMenuManager's sorting and error reporting. Screens are
 * read back as text from the fixture, where fields marked "(highlighted)" are the ones validation
 * rejected.
 */
using System.Collections.Generic;
using System.Linq;
using Bribeto.Shared;
using Xunit;

namespace Bribeto.Tests
{
    [Collection("app")]
    public class HelpTests
    {
        readonly AppFixture _app;

        public HelpTests(AppFixture app)
        {
            _app = app;
            _app.SignOut();
        }

        [Fact]
        public void HelpOpensTheFaq()
        {
            var screen = _app.Do("tap Help");
            Assert.Contains("v1.0.0(10000) | ©2023 Bribeto Solutions Inc.", screen);
            screen = _app.Do("tap FAQ");
            Assert.Contains("== FAQ ==", screen);
            Assert.Contains("How do I follow a class?", screen);
        }

        [Fact]
        public void FeedbackIsCheckedThenSent()
        {
            _app.Do("tap Help");
            _app.Do("tap Feedback");
            _app.Do("type Your email = a@b");
            _app.Do("type text = Hi");
            var screen = _app.Do("tap Send");
            // Both the short email and the two-letter text are rejected on the first send, and the
            // form stays open for correction.
            Assert.Contains("<Your email: a@b> (highlighted)", screen);
            Assert.Contains("<text: Hi> (highlighted)", screen);

            _app.Do("type Your email = sam@home.example");
            _app.Do("type text = Great app, thanks");
            screen = _app.Do("tap Send");
            Assert.Contains("ALERT Feedback: Thank you for your feedback!", screen);
            // A valid send shows the thank-you alert and closes the form, so its title is gone
            // from the screen.
            Assert.DoesNotContain("== Feedback ==", screen);
        }

        [Fact]
        public void StaffContactsAreGroupedByTag()
        {
            var screen = _app.Do("tap Staff Contacts");
            Assert.Contains("-- Office --", screen);
            Assert.Contains("-- Teachers --", screen);
            Assert.DoesNotContain("Chris Park", screen);
            _app.Do("tap Pat Morgan");
        }

        [Fact]
        public void InfoMenusSortAndReportServerErrors()
        {
            var manager = _app.OnMain(() => new InfoMenuManager<SchoolResourceItem>("i?tag=none"));
            _app.OnMain(() => manager.SortToTargetList(new List<SchoolResourceItem>
            {
                new SchoolResourceItem { Sid = 1, Sequence = 2, Tag = "a", Title = "Second" },
                new SchoolResourceItem { Sid = 2, Sequence = 1, Tag = "b", Title = "First" },
                new SchoolResourceItem { Sid = 3, Sequence = 2, Tag = "a", Title = "Also second", FacilityId = 7 },
                new SchoolResourceItem { Sid = 4, Sequence = 2, Tag = "a", Title = "Before second" }
            }));
            // Traced order: Sid 2 has Sequence 1 and comes first. Among the Sequence 2 items, Sid
            // 3 carries a FacilityId and is left out. "Before second" then comes ahead of
            // "Second", which matches ordering by title within equal sequences.
            Assert.Equal(new[] { "First", "Before second", "Second" }, manager.Cast<InfoMenu>().Select(i => i.Title));

            bool modal = false;
            // Only the toast is checked, so the returned page is discarded; an unknown menu name
            // gives the not-available message.
            _app.OnMain(() => { _ = CommandListView.PageForUrl("menu:missing", "Missing", ref modal); });
            Assert.Contains("TOAST Campus App: This information is not available.", _app.ShowUntil("TOAST"));
            // The parents menu needs a signed-in user, and the constructor signed out, so the
            // sign-in toast appears instead of a page.
            _app.OnMain(() => { _ = CommandListView.PageForUrl("menu:parents", "Parents", ref modal); });
            Assert.Contains("TOAST Campus App: You must sign in to access this information.", _app.ShowUntil("TOAST"));
        }
    }
}
