/*
 * Starts the app fresh or with a signed-in state and checks the first pages, the version title,
 * screen width and device token, then calls SettingPage.XmlForClass on a sample reply.
 */
using System.Linq;
using AndroidHost;
using Xunit;

namespace RenveTra.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsSignInTitledWithVersionAndSettingsOverIt()
        {
            using (var app = new AppDriver())
            {
                app.Start();
                app.Shown<SettingPage>();
                // SettingPage is shown while LoginPage is still the NavigationPage's current page.
                var login = ((Xamarin.Forms.NavigationPage)RenveTra.CurrRenveTra.MainPage).CurrentPage;
                Assert.IsType<LoginPage>(login);
                Assert.Equal("Version: " + typeof(Droid.MainActivity).Assembly.GetName().Version, login.Title);
                Assert.Equal(360, RenveTra.ScreenWidth);
                Assert.False(string.IsNullOrEmpty(AzureKey.deviceToken));
            }
        }

        [Fact]
        public void SavedSignedInStateOpensHome()
        {
            using (var app = new AppDriver())
            {
                app.StartSignedIn();
                Assert.Empty(Screen.Shown.OfType<LoginPage>());
            }
        }

        [Fact]
        public void XmlForClassSlicesTheTagsAndWrapsThemAsAList()
        {
            using (var app = new AppDriver())
            {
                app.Start();
                var page = app.Shown<SettingPage>();
                string reply = "<NewDataSet><A><x>1</x></A><B>2</B><A><x>3</x></A></NewDataSet>";
                // With false the text runs from the first <A> to the last </A>, keeping the <B>
                // between them.
                Assert.Equal("<A><x>1</x></A><B>2</B><A><x>3</x></A>", page.XmlForClass(reply, "A", false));
                // The default wraps that slice in ArrayOfA, with newlines around it.
                Assert.Equal("<ArrayOfA>\n<A><x>1</x></A><B>2</B><A><x>3</x></A>\n</ArrayOfA>", page.XmlForClass(reply, "A"));
                // An absent tag gives an empty string.
                Assert.Equal("", page.XmlForClass(reply, "C", true));
            }
        }
    }
}
