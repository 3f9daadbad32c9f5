/*
 * Saves settings to the device file, starts the app at LoginPage and signs in with typed
 * passwords, checking the warning, the landing page, device tokens and what is saved afterwards.
 * The last test edits SettingPage itself and compares the saved file, including that cancel leaves
 * it unchanged.
 */
using System.IO;
using System.Linq;
using AndroidHost;
using Xamarin.Forms;
using Xunit;

namespace RenveTra.Tests
{
    /// <summary>Settings and signing in through LoginPage.</summary>
    public class SignInTests
    {
        static LoginPage StartAtSignIn(AppDriver app, wbsLoginItem saved)
        {
            // Settings are saved before Start so the app reads them at launch.
            AppDriver.SaveSettings(saved);
            app.Start();
            return app.Shown<LoginPage>();
        }

        [Fact]
        public void SigningInChecksTheVersionRegistersTheTokenAndOpensHome()
        {
            using (var app = new AppDriver())
            {
                // An empty saved password keeps the start at LoginPage.
                var login = StartAtSignIn(app, app.Login(password: ""));
                app.Type(login, "請輸入密碼", "1234");
                app.Press(login, "登入");
                app.Shown<HomePage>();
                var buy = app.Shown<BuyPage>();
                app.View<ListView>(buy);
                // Exactly this device's token is registered for staff.
                Assert.Equal(new[] { AzureKey.deviceToken }, app.State.DeviceTokens("staff"));
                Assert.True(AppDriver.SavedSettings().IsPass);
                // Signing in records the database version 830.
                Assert.Equal(830, BasePage.iDbversion);
            }
        }

        /// <summary>
        /// Each row gives the account, the typed password, the expected alert and the page it ends
        /// on; expired and initial passwords go to PwdModify.
        /// </summary>
        [Theory]
        [InlineData("staff", "", "密碼不可空白!", typeof(LoginPage))]
        [InlineData("staff", "9999", "wrong DB name, account or password", typeof(LoginPage))]
        [InlineData("retired", "1234", "帳號未啟用", typeof(LoginPage))]
        [InlineData("expired", "1234", "密碼已到期，請變更密碼!", typeof(PwdModify))]
        [InlineData("newbie", "0000", "目前為初始密碼，請變更密碼!", typeof(PwdModify))]
        public void EachRefusedSignInWarnsAndLandsOnItsPage(string account, string password, string warning, System.Type landing)
        {
            using (var app = new AppDriver())
            {
                var login = StartAtSignIn(app, app.Login(account, ""));
                app.Type(login, "請輸入密碼", password);
                app.Press(login, "登入");
                app.Alert(warning);
                app.WaitFor(() => Screen.Shown.Any(p => p.GetType() == landing), landing.Name);
                Assert.Empty(Screen.Shown.OfType<HomePage>());
                // No token is registered for a refused account.
                Assert.Empty(app.State.DeviceTokens(account));
            }
        }

        [Fact]
        public void AnUnreachableServerSendsTheUserToTheSettings()
        {
            using (var app = new AppDriver())
            {
                var saved = app.Login(password: "");
                // A port with no listener makes the sign-in fail to connect.
                saved.Url = "http://127.0.0.1:" + AppDriver.FreePort();
                var login = StartAtSignIn(app, saved);
                app.Type(login, "請輸入密碼", "1234");
                app.Press(login, "登入");
                app.Alert("登入失敗，請檢查登入設定!");
                app.Shown<SettingPage>();
            }
        }

        [Fact]
        public void SavedSettingsKeepThePasswordOnlyWithTheSwitchOnAndCancelLeavesThem()
        {
            using (var app = new AppDriver())
            {
                // Without saved settings the start shows SettingPage.
                app.Start();
                var settings = app.Shown<SettingPage>();
                app.Type(settings, "請輸入網址", app.Server.Url);
                app.Type(settings, "請輸入資料庫名稱", AppDriver.DB);
                app.Type(settings, "請輸入帳號", "staff");
                app.Type(settings, "請輸入密碼", "1234");
                app.Press(settings, "儲存");
                var login = app.Shown<LoginPage>();
                Assert.Equal("1234", AppDriver.SavedSettings().Password);
                Assert.Equal("staff", app.View<Entry>(login, e => e.Placeholder == "請輸入帳號").Text);

                // The login page's first toolbar item reopens the settings.
                app.Do(() => login.ToolbarItems[0].Command.Execute(null));
                settings = app.Shown<SettingPage>();
                // With the switch off the password is not kept.
                app.Do(() => app.View<Switch>(settings).IsToggled = false);
                app.Type(settings, "請輸入密碼", "1234");
                app.Press(settings, "儲存");
                app.Shown<LoginPage>();
                var saved = AppDriver.SavedSettings();
                // Url, database and account stay; the password is saved empty and PassKeep false.
                Assert.Equal(new[] { app.Server.Url, AppDriver.DB, "staff", "" }, new[] { saved.Url, saved.DBName, saved.Account, saved.Password });
                Assert.False(saved.PassKeep);

                string before = File.ReadAllText(AppDriver.SettingsFile);
                app.Do(() => login.ToolbarItems[0].Command.Execute(null));
                settings = app.Shown<SettingPage>();
                app.Type(settings, "請輸入帳號", "mei");
                app.Press(settings, "取消");
                app.Shown<LoginPage>();
                // Cancel writes nothing to the file and the in-memory LoginItem keeps staff.
                Assert.Equal(before, File.ReadAllText(AppDriver.SettingsFile));
                Assert.Equal("staff", LoginItem.Account);
            }
        }
    }
}
