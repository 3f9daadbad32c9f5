// Stand-in for what the Android platform does with pages, without drawing them: it keeps the
// modal stack, works out which pages are on screen (the top modal page or MainPage, and inside
// it each navigation page's and tab page's current page and a flyout's menu and detail), marks
// them platform-enabled and sends Appearing and Disappearing as they come and go; pushes and pops
// end a moment later, as a page transition does. It prints each page shown, answers alerts
// (accept unless Answers says otherwise) and prints opened links.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    public static class Screen
    {
        static Application app;
        static WindowModals modals = new WindowModals();
        static List<Page> shown = new List<Page>();
        static readonly HashSet<Page> watched = new HashSet<Page>();
        static readonly object subscriber = new object();
        static readonly PropertyInfo isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>Answers to the next alerts that ask a question; an empty queue accepts.</summary>
        public static readonly ConcurrentQueue<bool> Answers = new ConcurrentQueue<bool>();
        /// <summary>Every alert shown, as "title: message".</summary>
        public static readonly List<string> Alerts = new List<string>();
        public static readonly List<Uri> OpenedUris = new List<Uri>();

        /// <summary>The pages on screen, outermost first.</summary>
        public static IReadOnlyList<Page> Shown { get { return shown; } }

        internal static void Show(Application application)
        {
            if (app != null)
                app.PropertyChanged -= OnAppPropertyChanged;
            app = application;
            modals = new WindowModals();
            shown = new List<Page>();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, OnAlert);
            var proxy = (NavigationProxy)typeof(Application).GetProperty("NavigationProxy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(app);
            proxy.Inner = modals;
            app.PropertyChanged += OnAppPropertyChanged;
            Refresh();
        }

        static void OnAppPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MainPage")
            {
                // A new main page replaces the whole window, modal pages included.
                modals.Pages.Clear();
                Refresh();
            }
        }

        static void OnContainerChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "Flyout")
                Refresh();
        }

        static IEnumerable<Page> OnScreen(Page page)
        {
            if (page == null)
                yield break;
            yield return page;
            IEnumerable<Page> inner = Enumerable.Empty<Page>();
            if (page is NavigationPage navigation)
                inner = OnScreen(navigation.CurrentPage);
            else if (page is TabbedPage tabs)
                inner = OnScreen(tabs.CurrentPage);
            else if (page is FlyoutPage flyout)
                inner = OnScreen(flyout.Flyout).Concat(OnScreen(flyout.Detail));
            foreach (var p in inner)
                yield return p;
        }

        static bool refreshing, again;

        static void Refresh()
        {
            if (refreshing)
            {
                // A page's Appearing changed the screen: the running refresh starts over.
                again = true;
                return;
            }
            refreshing = true;
            try
            {
                do
                {
                    again = false;
                    var root = modals.Pages.Count > 0 ? modals.Pages[modals.Pages.Count - 1] : app.MainPage;
                    var now = OnScreen(root).ToList();
                    foreach (var page in shown.Where(p => !now.Contains(p)).Reverse().ToList())
                        page.SendDisappearing();
                    var added = now.Where(p => !shown.Contains(p)).ToList();
                    shown = now;
                    foreach (var page in added)
                    {
                        if (page is NavigationPage || page is MultiPage<Page> || page is FlyoutPage)
                        {
                            if (watched.Add(page))
                            {
                                page.PropertyChanged += OnContainerChanged;
                                if (page is INavigationPageController navigation)
                                {
                                    navigation.PushRequested += OnTransition;
                                    navigation.PopRequested += OnTransition;
                                    navigation.PopToRootRequested += OnTransition;
                                }
                            }
                        }
                        else
                        {
                            Console.WriteLine("[page] " + page.GetType().Name + " \"" + page.Title + "\"");
                        }
                        isPlatformEnabled.SetValue(page, true);
                    }
                    foreach (var page in added)
                    {
                        page.SendAppearing();
                        if (again)
                            break;
                    }
                } while (again);
            }
            finally
            {
                refreshing = false;
            }
        }

        /// <summary>A push or pop ends a moment later on the main thread, as a platform's page transition does.</summary>
        static void OnTransition(object sender, NavigationRequestedEventArgs args)
        {
            var done = new TaskCompletionSource<bool>();
            MainThread.Post(() => done.SetResult(true));
            args.Task = done.Task;
        }

        static void OnAlert(Page page, AlertArguments args)
        {
            bool answer = true;
            if (args.Accept != null && Answers.TryDequeue(out bool queued))
                answer = queued;
            lock (Alerts)
                Alerts.Add(args.Title + ": " + args.Message);
            Console.WriteLine("[alert] " + args.Title + ": " + args.Message + " -> " + (args.Accept == null ? args.Cancel : answer ? args.Accept : args.Cancel));
            args.SetResult(answer);
        }

        internal static void OpenUri(Uri uri)
        {
            lock (OpenedUris)
                OpenedUris.Add(uri);
            Console.WriteLine("[open] " + uri);
        }

        /// <summary>The window's modal pages, as the platform keeps them.</summary>
        class WindowModals : INavigation
        {
            public readonly List<Page> Pages = new List<Page>();

            public IReadOnlyList<Page> ModalStack { get { return Pages.ToList(); } }
            public IReadOnlyList<Page> NavigationStack { get { return new List<Page>(); } }

            public Task PushModalAsync(Page page) { return PushModalAsync(page, true); }

            public Task PushModalAsync(Page page, bool animated)
            {
                Pages.Add(page);
                Refresh();
                return Task.FromResult(0);
            }

            public Task<Page> PopModalAsync() { return PopModalAsync(true); }

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = Pages[Pages.Count - 1];
                Pages.RemoveAt(Pages.Count - 1);
                Refresh();
                return Task.FromResult(page);
            }

            public void InsertPageBefore(Page page, Page before) { throw new NotSupportedException(); }
            public Task<Page> PopAsync() { throw new NotSupportedException(); }
            public Task<Page> PopAsync(bool animated) { throw new NotSupportedException(); }
            public Task PopToRootAsync() { throw new NotSupportedException(); }
            public Task PopToRootAsync(bool animated) { throw new NotSupportedException(); }
            public Task PushAsync(Page page) { throw new NotSupportedException(); }
            public Task PushAsync(Page page, bool animated) { throw new NotSupportedException(); }
            public void RemovePage(Page page) { throw new NotSupportedException(); }
        }
    }
}
