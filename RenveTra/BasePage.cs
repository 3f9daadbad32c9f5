/*
 * Gives pages a shared base. The constructor builds a centred loading indicator in MainContainer,
 * with a spinner row above a grey "Loading..." row, and asks iOS for full-screen modal
 * presentation. Login hands a wbsLoginItem to the platform FuncInterface service, and ChangeClass
 * builds one from the static LoginItem values. XmlForClass cuts a run of repeated elements out of
 * an XML string, and ConvertUri checks a URL pattern on iOS only.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Threading.Tasks;

using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace RenveTra
{
    public class BasePage : ContentPage
    {
        /// <summary>
        /// Holds the loading indicator; the constructor doesn't assign it to Content, so a page
        /// must place it itself.
        /// </summary>
        public StackLayout MainContainer;

        public String Text { get; set; }
        public Boolean OpenFlag { get; set; }

        /// <summary>
        /// Resolves the platform FuncInterface implementation and returns whatever its LoginFlag
        /// gives for the supplied login data.
        /// </summary>
        public async Task<Object> Login(wbsLoginItem oLogin)
        {
            return DependencyService.Get<FuncInterface>().LoginFlag(oLogin);
        }

        public int iServerVer = 20210813;
        protected static RenveTra CurrRenveTra { get { return RenveTra.CurrRenveTra; } }
        public BasePage()
        {
            var actInd = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            var lbl = new Label
            {
                Text = "Loading...",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Large,typeof(Label))
            };
            var indicatorLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 10,
                Spacing = 10,
                BackgroundColor = Color.Transparent
            };
            var labelLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 10,
                Spacing = 10,
                BackgroundColor = Color.Transparent
            };
            MainContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Children= {indicatorLayout}
            };
            indicatorLayout.Children.Add(actInd);
            labelLayout.Children.Add(lbl);
            MainContainer.Children.Add(indicatorLayout);
            MainContainer.Children.Add(labelLayout);
            On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FullScreen);
        }

        public static int iDbversion = 228;
        /// <summary>
        /// Keeps the text from the first start tag through the last end tag, then optionally wraps
        /// it in an ArrayOf root, the root name XmlSerializer uses for arrays. Example:
        /// "&lt;r&gt;&lt;Item&gt;a&lt;/Item&gt;&lt;Item&gt;b&lt;/Item&gt;&lt;/r&gt;" with tag
        /// "Item" gives start 3, last end 24 and length 24-3+7=28, so
        /// "&lt;Item&gt;a&lt;/Item&gt;&lt;Item&gt;b&lt;/Item&gt;" is wrapped in ArrayOfItem. A
        /// missing start tag returns an empty string, and the end tag must follow the start tag or
        /// Substring throws.
        /// </summary>
        public String XmlForClass(String sXml, String sTag, bool bArrayOf = true)
        {
            string strInitTag = "<" + sTag + ">";
            string strEndTag = "</" + sTag + ">";

            if (sXml.Contains(strInitTag))
            {
                sXml = sXml.Substring(sXml.IndexOf(strInitTag), (sXml.LastIndexOf(strEndTag) - sXml.IndexOf(strInitTag)) + strEndTag.Length);
                if (bArrayOf == true)
                {
                    sXml = "<ArrayOf" + sTag + ">\n" + sXml + "\n</ArrayOf" + sTag + ">";
                }
                return sXml;
            }
            else
            {
                return string.Empty;
            }
        }

        public struct RegularExp
        {
            public const string Url = @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$";
        }

        /// <summary>
        /// Copies Url, DBName, Account, Password and PassKeep from the static LoginItem into a new
        /// object; IsPass is not copied.
        /// </summary>
        public wbsLoginItem ChangeClass()
        {
            return new wbsLoginItem
            {
                Url = LoginItem.Url,
                DBName = LoginItem.DBName,
                Account = LoginItem.Account,
                Password = LoginItem.Password,
                PassKeep = LoginItem.PassKeep,
            };
        }

        /// <summary>
        /// Only iOS tests the pattern (http or https, a dotted host of word characters or hyphens,
        /// optional path); every other platform returns false whatever the value.
        /// </summary>
        public bool ConvertUri(string value)
        {
            if (Device.OS == TargetPlatform.iOS)
                return Regex.IsMatch(value, RegularExp.Url);
            else
                return false;
        }

    }
}
