/*
 * Tests the Messages tab: which messages the list holds for a signed-out user and for staff,
 * message details, Quick Share with a photo, the Add sheet, push notifications and launch ids, and
 * MsgDataTemplateSelector's choice of cell. Most steps use the fixture's text commands. MsgManager
 * and App.Instance are reached directly on the main thread to reload data or set a launch id.
 */
using System.IO;
using System.Linq;
using Bribeto.Shared;
using Xamarin.Forms;
using Xunit;

namespace Bribeto.Tests
{
    [Collection("app")]
    public class MessagesTests
    {
        readonly AppFixture _app;

        public MessagesTests(AppFixture app)
        {
            _app = app;
            _app.Home();
        }

        [Fact]
        public void TheListHoldsTheFollowedMessagesAndChangesWithTheUser()
        {
            _app.SignOut();
            var screen = _app.Do("tab Messages");
            Assert.Contains("School is closed on Monday for the holiday.", screen);
            // Signed out, the class message stays hidden. After signing in as staff it appears and
            // is still there after a refresh.
            Assert.DoesNotContain("Quiz on fractions this Friday.", screen);

            _app.SignIn("staff@school.example", "teacher123");
            screen = _app.Do("tab Messages");
            Assert.Contains("Quiz on fractions this Friday.", screen);
            Assert.Contains("Quiz on fractions this Friday.", _app.Do("refresh"));
        }

        [Fact]
        public void DetailsShowTheLinkOrTheTextAndShare()
        {
            _app.Do("tab Messages");
            var screen = _app.Do("tap Read the new newsletter");
            Assert.Contains("== Message ==", screen);
            Assert.Contains("web page https://school.example/news/newsletter", screen);
            _app.Do("back");
            screen = _app.Do("tap School is closed on Monday");
            // A message with a link opens as a web page, while a text-only message renders its
            // text instead.
            Assert.Contains("web text: School is closed on Monday for the holiday.", screen);
            _app.Do("tap Share");
        }

        [Fact]
        public void QuickShareSendsAMessageWithAPhoto()
        {
            _app.SignIn("staff@school.example", "teacher123");
            Assert.Contains("[Add]", _app.Do("tab Messages"));
            Assert.Contains("ACTION SHEET Add Message", _app.Do("tap Add"));
            // The Add sheet opens the Quick Share form, and sending it empty is refused with a
            // toast before anything is sent.
            Assert.Contains("== Quick Share ==", _app.Do("answer Quick Share to Group or Everyone"));
            Assert.Contains("TOAST Quick Share: Please enter a message.", _app.Do("tap Send"));

            // The image goes into a Pictures folder under the fixture's data directory, where Add
            // Photo finds it, as the file name shown afterwards confirms.
            var pictures = Directory.CreateDirectory(Path.Combine(AppFixture.DataDir, "Pictures"));
            File.WriteAllBytes(Path.Combine(pictures.FullName, "trip.png"),
                new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 3, 32, 0, 0, 2, 88, 8, 2, 0, 0, 0 });
            _app.Do("pick To = Grade 5 Math");
            _app.Do("type Message = Field trip forms are due");
            Assert.Contains("trip.png", _app.Do("tap Add Photo"));
            Assert.Contains("TOAST Quick Share: Your message was sent.", _app.Do("tap Send"));

            // The test blocks on GetData so that the sent message is loaded before it is looked up
            // by its text.
            _app.OnMain(() => MsgManager.Instance.GetData()).Wait();
            var msg = _app.OnMain(() => MsgManager.Instance.Cast<MsgModel>().First(m => m.Text == "Field trip forms are due"));
            // The group picked in To comes back as the title, with a space on each side.
            Assert.Equal(" Grade 5 Math ", msg.Title);
            Assert.Equal((short)800, msg.GetFirstImage().X);
        }

        [Fact]
        public void CancelOnTheAddSheetOpensNothing()
        {
            _app.SignIn("staff@school.example", "teacher123");
            _app.Do("tab Messages");
            _app.Do("tap Add");
            var screen = _app.Do("answer Cancel");
            Assert.Contains("[Add]", screen);
            Assert.DoesNotContain("web page", screen);
        }

        [Fact]
        public void APushShowsAToastReloadsAndOpensMessages()
        {
            // A push arriving while the app is open switches to the Messages tab and shows its
            // title and text as a toast.
            var shown = _app.Do("push 0 Office = Early dismissal today");
            Assert.Contains("Tabs: Home | [Messages]", shown);
            Assert.Contains("TOAST Office: Early dismissal today", shown);

            _app.Home();
            // Opening a message id goes straight to that message's detail page.
            shown = _app.Do("open 9002");
            Assert.Contains("== Message ==", shown);
            Assert.Contains("web page https://school.example/news/newsletter", shown);

            _app.Home();
            _app.OnMain(() =>
            {
                // A launch id set before a reload makes the loaded data open that message. The id
                // is then cleared, so it opens only once.
                App.Instance.LaunchMsgId = 9001;
                _ = MsgManager.Instance.GetData();
            });
            Assert.Contains("web text: School is closed on Monday for the holiday.", _app.ShowUntil("web text"));
            Assert.Null(App.Instance.LaunchMsgId);
        }

        [Fact]
        public void TheTemplateFollowsImageSizeAndIcon()
        {
            var selector = new MsgDataTemplateSelector
            {
                MsgIconTemplate = new DataTemplate(typeof(MsgListCell)),
                MsgTintedIconTemplate = new DataTemplate(typeof(TintedIconMsgListCell)),
                MsgImageTemplate = new DataTemplate(typeof(ImageMsgListCell)),
                MsgWideImageTemplate = new DataTemplate(typeof(WideImageMsgListCell))
            };
            // Builds a message whose single attachment has the given size, or a message with no
            // attachments when x is null.
            MsgModel Msg(string icon, short? x = null, short? y = null) => new MsgModel
            {
                Icon = icon,
                Attachments = x == null ? null : new[] { new Attachment { Url = "https://app.example/att/a.png", X = x, Y = y } }
            };

            // Traced cases: only the large 800 by 600 image gets the wide template. The smaller
            // 300 by 200 and the portrait 400 by 500 both get the plain image template.
            Assert.Same(selector.MsgWideImageTemplate, selector.SelectTemplate(Msg("news", 800, 600), null));
            Assert.Same(selector.MsgImageTemplate, selector.SelectTemplate(Msg("news", 300, 200), null));
            Assert.Same(selector.MsgImageTemplate, selector.SelectTemplate(Msg("news", 400, 500), null));
            // Without attachments the icon decides: "blank" gets the plain icon cell and "alert"
            // the tinted one.
            Assert.Same(selector.MsgIconTemplate, selector.SelectTemplate(Msg("blank"), null));
            Assert.Same(selector.MsgTintedIconTemplate, selector.SelectTemplate(Msg("alert"), null));
        }
    }
}
