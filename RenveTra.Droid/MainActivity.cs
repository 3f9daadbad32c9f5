using Acr.UserDialogs;
using Android.App;
using Android.OS;
using Firebase.Iid;

namespace RenveTra.Droid
{
    /// <summary>
    /// The activity Android starts: it sets up Forms and the dialogs, passes the screen size and
    /// the push token to the shared code and loads the app.
    /// </summary>
    [Activity(Label = "RenveTra", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            UserDialogs.Init(this);

            var metrics = Resources.DisplayMetrics;
            RenveTra.ScreenWidth = (int)(metrics.WidthPixels / metrics.Density);
            RenveTra.ScreenHeight = (int)(metrics.HeightPixels / metrics.Density);

            AzureKey.deviceToken = FirebaseInstanceId.Instance.Token;

            LoadApplication(new RenveTra());
        }
    }
}
