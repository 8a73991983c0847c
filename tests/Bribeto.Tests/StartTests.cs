/*
 * Checks app start-up: the tab bar, the welcome text, a stored device id, a registration time and
 * database schema version 1. It then checks that resume registers again only once the last
 * registration is old enough, and that app links route to known pages or fall back to home.
 */
using System;
using System.Reflection;
using System.Threading;
using Bribeto.Shared;
using Xunit;

namespace Bribeto.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
            _app.Home();
        }

        [Fact]
        public void StartShowsTabsAndRegistersTheDevice()
        {
            var screen = _app.Show();
            Assert.Contains("Tabs: [Home] | Messages | Calendar | Classes | Groups", screen);
            Assert.Contains("Welcome back! Spring concert tickets are on sale.", screen);
            Assert.NotEqual("", Settings.AppUuid);
            Assert.True(AccountManager.Instance.LastRegistered > DateTime.MinValue);
            Assert.Equal(1, _app.OnMain(() => App.DbConnection.ExecuteScalarAsync<int>("pragma user_version;").Result));
        }

        [Fact]
        public void ResumeRegistersAgainOnlyAfterTwoMinutes()
        {
            _app.Do("resume");
            // The sleep gives the resume handling time to finish before LastRegistered is read.
            Thread.Sleep(5500);
            var recent = AccountManager.Instance.LastRegistered;
            Assert.True(DateTime.UtcNow - recent < TimeSpan.FromSeconds(120));

            // Reflection backdates the private timestamp by 200 seconds, past the two-minute
            // limit, so the next resume must register again.
            var field = typeof(AccountManager).GetField("_lastRegistered", BindingFlags.Instance | BindingFlags.NonPublic);
            var old = DateTime.UtcNow.AddSeconds(-200);
            field.SetValue(AccountManager.Instance, old);
            _app.Do("resume");
            Thread.Sleep(5500);
            _app.Do("show");
            // A fresh registration puts the time well past 150 seconds after the backdated value,
            // which a skipped one could not reach.
            Assert.True(AccountManager.Instance.LastRegistered > old.AddSeconds(150));
        }

        [Fact]
        public void AnAppLinkOpensItsRoute()
        {
            Assert.Contains("== Feedback ==", _app.Do("link https://school.example/feedback"));
            _app.Home();
            // Unknown paths and links to other hosts both leave the home screen showing.
            Assert.Contains("Welcome back!", _app.Do("link https://school.example/nosuch"));
            Assert.Contains("Welcome back!", _app.Do("link https://other.example/help"));
        }
    }
}
