using System.Reflection;

[assembly: Xamarin.Forms.Dependency(typeof(RenveTra.Droid.GetDeviceInfo))]
namespace RenveTra.Droid
{
    /// <summary>
    /// Implements DeviceInterface: the app's version is this assembly's.
    /// </summary>
    public class GetDeviceInfo : DeviceInterface
    {
        public string GetAppVersion()
        {
            return typeof(GetDeviceInfo).Assembly.GetName().Version.ToString();
        }
    }
}
