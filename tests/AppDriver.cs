/*
 * Gives each test a fresh setup: the constructor deletes the saved settings file, loads new
 * back-office state, starts a SoapServer on a free loopback port and clears the alerts, answers
 * and faults left in shared static state. A test may then write settings with SaveSettings and
 * launch the app with Start or StartSignedIn. Every lookup (Shown, View, Alert) polls through
 * WaitFor, which runs its check on the main thread until it holds, fails on an app fault, or times
 * out after 30 seconds. Actions (Type, Press, Tap, Select) first find their target this way and
 * then act through MainThread.Invoke. Dispose settles the app, stops the server and fails the test
 * if the main thread recorded any fault.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using AndroidHost;
using BackOffice;
using RenveTra.Droid;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RenveTra.Tests
{
    /// <summary>
    /// One test's world: the back-office stand-in on a free loopback port, the saved settings file,
    /// and the app started through MainActivity on the host stand-in, driven as a user drives it.
    /// </summary>
    public class AppDriver : IDisposable
    {
        public const string DB = "RenveTraDemo";
        public readonly SoapServer Server;
        public BackOfficeState State { get { return Server.State; } }
        public static string SettingsFile { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "oLoginItemDB.xml"); } }

        public AppDriver(int serverVersion = 20210813)
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            File.Delete(SettingsFile);
            // The state is loaded again from BackOfficeData.xml for each driver, so changes one
            // test makes to State do not reach the next.
            var state = BackOfficeState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackOfficeData.xml"), DateTime.UtcNow, serverVersion);
            Server = new SoapServer(FreePort(), state);
            Server.Start();
            Screen.Alerts.Clear();
            while (Screen.Answers.TryDequeue(out _)) { }
            // Faults is locked here as in WaitFor and Dispose; clearing it keeps an earlier test's
            // faults from failing this one.
            lock (MainThread.Faults)
                MainThread.Faults.Clear();
        }

        /// <summary>
        /// Binding port 0 makes the OS pick an unused loopback port; the listener is stopped at
        /// once so that SoapServer can bind that port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public wbsLoginItem Login(string account = "staff", string password = "1234", bool passKeep = true, bool isPass = false)
        {
            return new wbsLoginItem { Url = Server.Url, DBName = DB, Account = account, Password = password, PassKeep = passKeep, IsPass = isPass };
        }

        public static void SaveSettings(wbsLoginItem item)
        {
            using (var writer = new StreamWriter(SettingsFile))
                new XmlSerializer(typeof(wbsLoginItem)).Serialize(writer, item);
        }

        public static wbsLoginItem SavedSettings()
        {
            // Reading waits for Settle, so the file is read only once the main thread has stopped
            // doing work, which can include writing it.
            Settle();
            using (var reader = new StreamReader(SettingsFile))
                return (wbsLoginItem)new XmlSerializer(typeof(wbsLoginItem)).Deserialize(reader);
        }

        public void Start()
        {
            Launcher.Start(typeof(MainActivity));
        }

        /// <summary>Starts signed in as the account: the saved state of an earlier sign-in.</summary>
        public HomePage StartSignedIn(string account = "staff")
        {
            SaveSettings(Login(account, isPass: true));
            Start();
            // StartSignedIn returns only after the back office holds this device's token for the
            // account, which shows that the app reached the server during sign-in.
            WaitFor(() => State.DeviceTokens(account).Contains(AzureKey.deviceToken), "the buy page's sign-in check");
            return Shown<HomePage>();
        }

        /// <summary>Chooses the side menu's entry with the tag.</summary>
        public void Menu(string tag)
        {
            var list = View<ListView>(Shown<HomeMenuPage>());
            // Single throws if no menu item, or more than one, has the tag.
            Select(list, list.ItemsSource.Cast<MenuItem>().Single(m => m.MenuTag == tag));
        }

        /// <summary>Runs the check on the main thread until it holds.</summary>
        public void WaitFor(Func<bool> check, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            // Faults are checked before the clock, so an app failure is reported with its
            // exception instead of as a timeout. Polling is every 20 ms, and the timeout message
            // lists the page types on screen and the current alerts.
            while (!MainThread.Invoke(check))
            {
                lock (MainThread.Faults)
                    if (MainThread.Faults.Count > 0)
                        throw new Exception("The app failed while waiting for " + what, MainThread.Faults[0]);
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("Waited for " + what + "; on screen: " + string.Join(", ", Screen.Shown.Select(p => p.GetType().Name)) + "; alerts: " + string.Join(" | ", Alerts));
                Thread.Sleep(20);
            }
        }

        public T Shown<T>(Func<T, bool> where = null) where T : Page
        {
            T page = null;
            // The lambda stores the page as a side effect, so the page returned is the one the
            // last, successful check found. When several pages match, the last one in Screen.Shown
            // is taken.
            WaitFor(() => (page = Screen.Shown.OfType<T>().LastOrDefault(p => where == null || where(p))) != null, typeof(T).Name + " on screen");
            return page;
        }

        /// <summary>
        /// The list is copied under the lock, so callers can enumerate it while the app adds
        /// alerts.
        /// </summary>
        public static List<string> Alerts { get { lock (Screen.Alerts) return Screen.Alerts.ToList(); } }

        /// <summary>Waits for an alert whose message contains the text.</summary>
        public void Alert(string text)
        {
            WaitFor(() => Alerts.Any(a => a.Contains(text)), "an alert with \"" + text + "\"");
        }

        public void Do(Action action)
        {
            MainThread.Invoke(action);
        }

        public T Do<T>(Func<T> function)
        {
            return MainThread.Invoke(function);
        }

        public static IEnumerable<Element> Within(Element element)
        {
            // The walk is depth-first, with each child yielded before its descendants. A
            // ListView's Header and Footer come after its logical children, and OfType skips them
            // when they are null or not Elements.
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var inner in Within(child))
                    yield return inner;
            }
            if (element is ListView list)
                foreach (var part in new[] { list.Header, list.Footer }.OfType<Element>())
                {
                    yield return part;
                    foreach (var inner in Within(part))
                        yield return inner;
                }
        }

        public T View<T>(Page page, Func<T, bool> where = null) where T : Element
        {
            T view = null;
            // The first match in that depth-first order is returned.
            WaitFor(() => (view = Within(page).OfType<T>().FirstOrDefault(v => where == null || where(v))) != null, "a " + typeof(T).Name + " on " + page.GetType().Name);
            return view;
        }

        public void Type(Page page, string placeholder, string text)
        {
            var entry = View<Entry>(page, e => e.Placeholder == placeholder);
            Do(() => entry.Text = text);
        }

        public void Press(Page page, string text)
        {
            var button = View<Button>(page, b => b.Text == text);
            // SendClicked runs the button's Clicked handlers and its command as a press would, on
            // the main thread.
            Do(() => ((IButtonController)button).SendClicked());
        }

        public void Tap(View view)
        {
            // First throws if the view has no TapGestureRecognizer.
            Do(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        }

        public void Select(ListView list, object item)
        {
            Do(() => list.SelectedItem = item);
        }

        /// <summary>Waits until the app has had nothing to do for a while, so that nothing of this test runs on into the next.</summary>
        public static void Settle()
        {
            // The loop ends after three 100 ms windows in a row in which MainThread.Done did not
            // change, and any change resets the count. For example, Done readings of 5, 6, 6, 6, 6
            // give quiet counts of 0, 1, 2, 3.
            for (int quiet = 0; quiet < 3; )
            {
                int before = MainThread.Done;
                Thread.Sleep(100);
                quiet = MainThread.Done == before ? quiet + 1 : 0;
            }
        }

        public void Dispose()
        {
            // Settling before Stop lets app calls still in flight reach the server. The assert
            // then fails the test for faults raised after its last wait.
            Settle();
            Server.Stop();
            lock (MainThread.Faults)
                Xunit.Assert.Empty(MainThread.Faults);
        }
    }
}
