/*
 * Signs in, then drives the flyout menu by entry tag and checks which page or tab each entry
 * shows, with the About page chosen by the UI culture and by a tablet's split layout. The password
 * tests go through PwdModify's fields and check both the server and the settings saved on the
 * device. Logging out is checked against the device tokens held by the server state.
 */
using System.Globalization;
using System.Linq;
using AndroidHost;
using RenveTra.Droid;
using Xamarin.Forms;
using Xunit;

namespace RenveTra.Tests
{
    /// <summary>The menu, the About page, changing the password and logging out.</summary>
    public class MenuTests
    {
        [Fact]
        public void MenuEntriesOpenTheTabsThePasswordPageAndTheAboutPageInTheDevicesChinese()
        {
            using (var app = new AppDriver())
            {
                app.StartSignedIn();
                // Menu tags select tabs of the same TabPage, told apart by the current page's
                // title.
                app.Menu("ListPage");
                Assert.Equal("目前訂單", app.Shown<TabPage>(t => t.CurrentPage.Title == "目前訂單").CurrentPage.Title);
                app.Menu("HistPage");
                app.Shown<TabPage>(t => t.CurrentPage.Title == "歷史訂單");
                app.Menu("BuyPage");
                app.Shown<TabPage>(t => t.CurrentPage is BuyPage);
                app.Menu("PwdModify");
                app.Shown<PwdModify>();
                app.Menu("AboutPage");
                // The About text carries the assembly version.
                Assert.Contains("1.0.0.0", ((Label)app.Shown<AboutPage_CHT>().Content).Text);
                AppDriver.Settle();

                // Reads the culture inside app.Do so the same value can be put back afterwards.
                var device = app.Do(() => CultureInfo.CurrentUICulture);
                try
                {
                    // A simplified Chinese culture makes the About entry show AboutPage_CHS
                    // instead of AboutPage_CHT.
                    app.Do(() => CultureInfo.CurrentUICulture = new CultureInfo("zh-CN"));
                    app.StartSignedIn();
                    app.Menu("AboutPage");
                    var about = app.Shown<AboutPage_CHS>();
                    Assert.StartsWith("员工团购", ((Label)about.Content).Text);
                    Assert.Equal("关于", about.Title);
                    AppDriver.Settle();
                }
                finally
                {
                    // Restores the culture even when an assert fails, so the rest of the run sees
                    // the original one.
                    app.Do(() => CultureInfo.CurrentUICulture = device);
                }

                // On a tablet the menu stays beside the page (split): an entry still opens its page.
                var home = app.StartSignedIn();
                // The idiom changes after start, so UpdateFlyoutLayoutBehavior must run to apply
                // it to the home page.
                app.Do(() => { Device.SetIdiom(TargetIdiom.Tablet); home.UpdateFlyoutLayoutBehavior(); });
                app.Menu("ListPage");
                app.Shown<TabPage>(t => t.CurrentPage.Title == "目前訂單");
                app.Menu("AboutPage");
                app.Shown<AboutPage_CHT>();
            }
        }

        /// <summary>
        /// Types the three fields by their placeholders and presses save, leaving the outcome to
        /// the caller.
        /// </summary>
        static PwdModify OpenPasswordPage(AppDriver app, string old, string password, string again)
        {
            app.StartSignedIn();
            app.Menu("PwdModify");
            var page = app.Shown<PwdModify>();
            app.Type(page, "請輸入舊密碼", old);
            app.Type(page, "請輸入新密碼", password);
            app.Type(page, "請再次輸入新密碼", again);
            app.Press(page, "儲存變更");
            return page;
        }

        [Fact]
        public void ChangingThePasswordSignsInAgainAndSavesTheState()
        {
            using (var app = new AppDriver())
            {
                OpenPasswordPage(app, "1234", "5678", "5678");
                // Success signs in again and lands on HomePage.
                app.Alert("密碼變更成功!");
                app.Shown<HomePage>();
                Assert.True((bool)((object[])new GetWebServiceData().LoginFlag(app.Login(password: "5678")))[0]);
                var saved = AppDriver.SavedSettings();
                Assert.Equal("5678", saved.Password);
                // The saved settings hold the new password with IsPass on.
                Assert.True(saved.IsPass);
            }
        }

        [Theory]
        [InlineData("4321", "5678", "5678", "帳號 staff 的舊密碼錯誤!")]
        [InlineData("1234", "5678", "8765", "兩次輸入的新密碼不一致!")]
        [InlineData("1234", "", "", "The new password must not be empty.")]
        public void ThePasswordPageRefusesAndClearsItsFields(string old, string password, string again, string warning)
        {
            using (var app = new AppDriver())
            {
                var page = OpenPasswordPage(app, old, password, again);
                app.Alert(warning);
                // Every Entry on the page is emptied after the warning.
                app.WaitFor(() => AppDriver.Within(page).OfType<Entry>().All(e => e.Text == ""), "the fields cleared");
                // The original password still works, so it was not changed.
                Assert.True((bool)((object[])new GetWebServiceData().LoginFlag(app.Login()))[0]);
            }
        }

        [Theory]
        [InlineData(true, "1234")]
        [InlineData(false, "")]
        public void LoggingOutUnregistersTheTokenAndKeepsOrWipesThePassword(bool passKeep, string keptPassword)
        {
            using (var app = new AppDriver())
            {
                // IsPass true makes the start skip sign-in; passKeep decides what logging out
                // leaves of the password.
                AppDriver.SaveSettings(app.Login(passKeep: passKeep, isPass: true));
                app.Start();
                // The buy page registers the token on opening, so logging out has one to remove.
                app.WaitFor(() => app.State.DeviceTokens("staff").Contains(AzureKey.deviceToken), "the token registered by the buy page");
                app.Menu("Logout");
                app.Shown<LoginPage>();
                app.WaitFor(() => app.State.DeviceTokens("staff").Length == 0, "the token unregistered");
                var saved = AppDriver.SavedSettings();
                Assert.False(saved.IsPass);
                // With passKeep the password stays 1234, otherwise it is wiped; IsPass is cleared
                // either way.
                Assert.Equal(keptPassword, saved.Password);
                Assert.Empty(Screen.Shown.OfType<HomePage>());
            }
        }
    }
}
