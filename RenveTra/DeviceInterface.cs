/*
 * Declares a single member that returns the app version as text.
 */
namespace RenveTra
{
   public interface DeviceInterface
    {
        string GetAppVersion();
    }
}
