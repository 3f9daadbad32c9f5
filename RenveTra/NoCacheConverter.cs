using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenveTra
{
    /// <summary>
    /// Turns a picture path into an image source: a server URL is loaded with caching off, so a
    /// changed picture shows at once; any other text is a bundled file.
    /// </summary>
    public class NoCacheConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string sPath = value as string;
            if (string.IsNullOrEmpty(sPath))
                return null;
            if (sPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || sPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return new UriImageSource { CachingEnabled = false, Uri = new Uri(sPath) };
            return ImageSource.FromFile(sPath);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
