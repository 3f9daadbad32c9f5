// Plain stand-in for the Android host types that the Droid head calls: Activity and its
// attribute, Bundle, ResourceIdManager and the display metrics of a 360 x 640 dp phone screen.
// No Android runs here; the launcher (Launcher.cs) plays the part of the system that starts
// the activity.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity
    {
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        internal void Create(Android.OS.Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 1920;
        public float Density { get; } = 3f;
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Android refreshes the ids of library resources here; the app has none.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Firebase.Iid
{
    /// <summary>
    /// The push service's registration: one token for this device, made when first asked for.
    /// </summary>
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token { get; } = Guid.NewGuid().ToString("N");
    }
}
