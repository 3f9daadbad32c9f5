// Stand-in for the Acr.UserDialogs package, which NuGet does not serve here. It holds only the
// members the app calls; the loading mask is printed instead of drawn.
using System;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Clear,
        Gradient
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new LoadingDialogs();

        public static void Init(object activity)
        {
            Instance = new LoadingDialogs();
        }
    }

    public class LoadingDialogs : IUserDialogs
    {
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            Console.WriteLine("[loading] " + title + " (" + (maskType ?? MaskType.Black) + ")");
        }

        public void HideLoading()
        {
        }
    }
}
