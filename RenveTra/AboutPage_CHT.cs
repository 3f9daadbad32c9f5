using Xamarin.Forms;

namespace RenveTra
{
    /// <summary>
    /// About page in Traditional Chinese: the app, its version and what it is for.
    /// </summary>
    public class AboutPage_CHT : ContentPage
    {
        public AboutPage_CHT() : this("員工團購 App\n版本: {0}\n\n瀏覽公司的團購活動、下訂商品、查詢目前訂單與歷史訂單，並對購買過的商品留下評論。")
        {
        }

        protected AboutPage_CHT(string sText)
        {
            Title = AppResources.AboutPage;
            Padding = new Thickness(20);
            Content = new Label
            {
                Text = string.Format(sText, DependencyService.Get<DeviceInterface>().GetAppVersion()),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Gray
            };
        }
    }
}
