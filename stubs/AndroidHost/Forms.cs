// Plain stand-in for Xamarin.Forms' Android platform (Forms.Init and FormsAppCompatActivity).
// It gives Xamarin.Forms what a platform gives it (platform services, device info, system
// resources) and shows pages through Screen, which draws nothing.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            var metrics = activity.Resources.DisplayMetrics;
            Device.PlatformServices = new HostPlatformServices();
            Device.Info = new HostDeviceInfo(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
            // The idiom is always Phone here, whereas Xamarin.Forms on Android picks Tablet when
            // the screen's smallest width is at least 600 dp.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
        }

        class HostDeviceInfo : DeviceInfo
        {
            public HostDeviceInfo(int width, int height, float density)
            {
                PixelScreenSize = new Size(width, height);
                ScaledScreenSize = new Size(width / density, height / density);
                ScalingFactor = density;
            }

            public override Size PixelScreenSize { get; }
            public override Size ScaledScreenSize { get; }
            public override double ScalingFactor { get; }
        }

        class HostSystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                // The dictionary is empty here, while the Android provider fills in the system
                // styles behind the Device.Styles keys, so those styles are not found.
                return new ResourceDictionary();
            }
        }

        class HostTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => MainThread.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>The app's private storage (Forms keeps its image cache there): a folder under the temporary folder.</summary>
        class AppStorage : IIsolatedStorageFile
        {
            static readonly string root = Path.Combine(Path.GetTempPath(), "RenveTraAppStorage");

            static string Full(string path)
            {
                return Path.Combine(root, path);
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.FromResult(0);
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Full(path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Full(path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        class HostPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired { get { return !MainThread.IsCurrent; } }

            /// <summary>
            /// The theme is always Light here, while on Android it follows the device's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }

            public string RuntimePlatform { get { return Device.Android; } }

            public void BeginInvokeOnMainThread(Action action)
            {
                MainThread.Post(action);
            }

            public Ticker CreateTicker()
            {
                return new HostTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    var sb = new StringBuilder();
                    foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                        sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }

            // Android's sizes in scaled pixels.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await WebRequest.Create(uri).GetResponseAsync();
                return response.GetResponseStream();
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                return new AppStorage();
            }

            public void OpenUriAction(Uri uri)
            {
                Screen.OpenUri(uri);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => MainThread.Post(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }

            public void QuitApplication()
            {
                Console.WriteLine("[quit]");
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Every native view measures as zero here, whereas Android measures the native
                // view against the given constraints.
                return new SizeRequest(Size.Zero);
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            Screen.Show(application);
        }
    }
}
