/*
 * Shows one order line from a person's order history as a scrollable page: the picture and product
 * name, a framed grid of summary, price, limit, quantity and total, and, for history entries on a
 * new enough server, an editable comment with a save button. The constructor does all the work: it
 * fetches the stored comment, copies the order's identifying values into fields, builds the layout
 * and, for list entries, adds a toolbar command that cancels the booking. Those fields are shared
 * by the save handler and the cancel command, which both call the platform service obtained
 * through DependencyService.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenveTra
{
    public class ShowDetailPage : BasePage
    {
        /// <summary>
        /// Login passed to GetComment and later to UpdComment by the save handler; the cancel
        /// command runs under a different identity.
        /// </summary>
        wbsLoginItem wbsLoginItem;

        /// <summary>
        /// sTag selects the extra controls: "Hist" may add the comment editor, "List" adds the
        /// cancel toolbar item, and any other value adds neither. Every value the save handler and
        /// cancel command use is read here, so both depend on this constructor having run to the
        /// end.
        /// </summary>
        public ShowDetailPage(wbsLoginItem loginItem, PsnOrderHistoryItem oPsnOrderHistoryItem, string sTag, PsnOrderHistory psnOrderHistory)
        {
            wbsLoginItem = loginItem;
            psnOrderHistoryItem = oPsnOrderHistoryItem;
            // The service returns an object array, and the next two lines read index 0 as an
            // integer score and index 1 as the comment text, so an array shorter than two throws
            // here; a null at index 1 becomes an empty string through Convert.ToString and leaves
            // the editor blank.
            var getComment = GetComment(loginItem, oPsnOrderHistoryItem);
            int QualityScore = Convert.ToInt32(getComment[0]);
            string Comments = Convert.ToString(getComment[1]);
            vendorId = psnOrderHistory.VendorId;
            prodName = oPsnOrderHistoryItem.ProdName;
            // This value comes from the item's FromRowId and feeds the comment calls, while the
            // cancel call below takes FromRowCode from the history object instead.
            fromRowCode = Convert.ToInt32(oPsnOrderHistoryItem.FromRowId);
            billNo = oPsnOrderHistoryItem.BillNo;
            personId = psnOrderHistory.PersonId;
            orderTime = oPsnOrderHistoryItem.OrderTimeOriginal;
            // The picture has a fixed requested size of 250 by 200, whatever the source image's
            // size.
            var image = new Image { Source = oPsnOrderHistoryItem.PicFullName, WidthRequest = 250, HeightRequest = 200 };
            // When ConvertUri accepts the path, the plain source is replaced by a UriImageSource
            // with caching turned off, so the picture is downloaded again rather than served from
            // the image cache.
            if (ConvertUri(oPsnOrderHistoryItem.PicFullName))
            {
                image.Source = new UriImageSource()
                {
                    CachingEnabled = false,
                    Uri = new Uri(oPsnOrderHistoryItem.PicFullName)
                };
            }
            var prodNameTitle = new Label { Text = oPsnOrderHistoryItem.ProdName, HorizontalOptions = LayoutOptions.CenterAndExpand, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Color.Gray };
            var layoutTitle = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    image,
                    prodNameTitle
                }
            };
            var summaryTitle = new Label { Text = AppResources.ProdSummary, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, WidthRequest = 75 };
            var summary = new Label { Text = oPsnOrderHistoryItem.ProdSummary, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, WidthRequest = 220 };
            var priceTitle = new Label { Text = AppResources.Price, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, WidthRequest = 75 };
            var price = new Label { Text = oPsnOrderHistoryItem.Price, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.FromHex("#ffa000") };
            var limitTitle = new Label { Text = AppResources.PsnLimit, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, WidthRequest = 75 };
            var limit = new Label { Text = oPsnOrderHistoryItem.PsnLimit, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Black };
            var quantityTitle = new Label { Text = AppResources.QtySum, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, WidthRequest = 75 };
            var quantity = new Label { Text = oPsnOrderHistoryItem.Quantity, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Black };
            var cumulativeMoneyTitle = new Label { Text = AppResources.PriceCount, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Black, WidthRequest = 75 };
            var cumulativeMoney = new Label { Text = oPsnOrderHistoryItem.Money, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.FromHex("#ffa000") };
            var summaryTitle2 = new Label { Text = AppResources.OrderSummary, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, WidthRequest = 75 };
            var summary2 = new Label { Text = oPsnOrderHistoryItem.Summary, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, WidthRequest = 220 };
            // Each of the three grids has an Auto title column and a star value column; because
            // every title label requests a width of 75, the value columns of the three grids line
            // up under one another.
            var gridD = new Grid();
            gridD.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridD.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridD.Children.Add(summaryTitle, 0, 0);  //新增，(元件, columnIndex, rowIndex)
            gridD.Children.Add(summary, 1, 0);  //新增，(元件, columnIndex, rowIndex)
            var gridP = new Grid();
            gridP.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridP.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridP.Children.Add(priceTitle, 0, 0);  //新增，(元件, columnIndex, rowIndex)
            gridP.Children.Add(limitTitle, 0, 1);  //新增，(元件, columnIndex, rowIndex)
            gridP.Children.Add(quantityTitle, 0, 2);  //新增，(元件, columnIndex, rowIndex)
            gridP.Children.Add(cumulativeMoneyTitle, 0, 3);  //新增，(元件, columnIndex, rowIndex)
            gridP.Children.Add(price, 1, 0);  //新增，(元件, columnIndex, rowIndex)
            gridP.Children.Add(limit, 1, 1);  //新增，(元件, columnIndex, rowIndex)
            gridP.Children.Add(quantity, 1, 2);  //新增，(元件, columnIndex, rowIndex)
            gridP.Children.Add(cumulativeMoney, 1, 3);  //新增，(元件, columnIndex, rowIndex)
            var gridS = new Grid();
            gridS.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridS.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridS.Children.Add(summaryTitle2, 0, 0);  //新增，(元件, columnIndex, rowIndex)
            gridS.Children.Add(summary2, 1, 0);  //新增，(元件, columnIndex, rowIndex)
            var layoutProduct = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    gridD,
                    gridP,
                    gridS
                }
            };
            var frameProduct = new Frame
            {
                Padding = new Thickness(10, 10, 10, 5),
                BackgroundColor = Color.White,
                Content = layoutProduct
            };
            // The grey padded stack around the white frame shows as a 10-unit grey border on all
            // sides.
            var layoutProductFrame = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 10),
                BackgroundColor = Color.FromHex("#cccccc"),
                Children =
                {
                    frameProduct
                }
            };
            var commentLabel = new Label { Text = "評論", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Color.Gray };
            // Kept in a field so OnSaveButton can read whatever the user has typed at the moment
            // of saving.
            editor = new Editor
            {
                Text = Comments,
            };
            var saveButton = new Button
            {
                Text = "保存",
                BackgroundColor = Color.FromHex("#FFA000"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            saveButton.Clicked += OnSaveButton;
            // Starts empty so that layoutProductTemp always gets a third child; when the
            // conditions below fail, this empty stack is shown and no comment controls appear.
            StackLayout layoutComment = new StackLayout();
            if (sTag == "Hist")
            {
                object[] wParams = { 1001 };
                object[] versionInfo = (object[])DependencyService.Get<FuncInterface>().CheckAppVersion(loginItem, "CheckAppVersion", wParams, false);
                // The version string has "TB" removed and the rest parsed as an integer, so
                // "TB20210813" gives 20210813, which meets the threshold and shows the editor;
                // anything that is not a number after the removal makes Convert.ToInt32 throw.
                int iServer = Convert.ToInt32(Convert.ToString(versionInfo[0]).Replace("TB", ""));
                if (iServer >= 20210813)
                {
                    layoutComment = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(10, 10, 10, 10),
                        Children =
                        {
                            commentLabel,
                            editor,
                            saveButton
                        }
                    };
                }
            }
            // Device.OnPlatform gives 20 units of top padding on iOS and 0 on Android and Windows
            // Phone.
            var scrollLayout = new ScrollView
            {
                Padding = new Thickness(10, Device.OnPlatform(20, 0, 0), 10, 5)
            };
            var layoutProductTemp = new StackLayout
            {
                Children =
                {
                    layoutTitle,
                    layoutProductFrame,
                    layoutComment

                }
            };
            scrollLayout.Content = layoutProductTemp;
            Content = scrollLayout;
            if (sTag == "List")
            {
                string sGroupBuyData = string.Empty;
                // The cancel calls run under the identity from ChangeClass.
                wbsLoginItem owbsLoginItem = ChangeClass();
                // These parameters are fixed when the page is built and captured by the command
                // below, so the cancel uses the values from construction time.
                object[] wParams = { oPsnOrderHistoryItem.BillNo, Convert.ToInt32(psnOrderHistory.FromRowCode), Convert.ToInt64(oPsnOrderHistoryItem.OrderTimeOriginal) };
                this.ToolbarItems.Add(new ToolbarItem
                {
                    Text = "CHECK",
                    Icon = "delete.png",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(async () => {
                        var answer = await DisplayAlert(AppResources.Remind, AppResources.DeleteCheck, AppResources.Yes, AppResources.No);
                        if (answer)
                        {
                            // The server version is queried again at tap time rather than reused
                            // from the constructor, and only decides whether the vendor comment is
                            // deleted after a successful cancel.
                            object[] versionParams = { 1001 };
                            object[] versionInfo = (object[])DependencyService.Get<FuncInterface>().CheckAppVersion(loginItem, "CheckAppVersion", versionParams, false);
                            int iServer = Convert.ToInt32(Convert.ToString(versionInfo[0]).Replace("TB", ""));

                            sGroupBuyData = DependencyService.Get<FuncInterface>().GetXmlData(owbsLoginItem, "CancelOneBookApp", wParams, false, 0);
                            // Only the exact string "1" counts as success; any other reply,
                            // including an empty one, takes the error branch.
                            if (sGroupBuyData == "1")
                            {
                                if (iServer >= 20210813)
                                {
                                    // The vendor comment is deleted only after the booking is
                                    // cancelled, so a refused cancel keeps it; the result of that
                                    // call is not checked.
                                    object[] commentParams = { vendorId, fromRowCode, billNo, personId, orderTime };
                                    DependencyService.Get<FuncInterface>().GetXmlData2(owbsLoginItem, "DelVendorComment", commentParams, false, "EipVendor");
                                }
                                // Subscribers are told about the cancelled item before the page is
                                // popped; with no subscriber the null-conditional call does
                                // nothing and the page still closes.
                                ProductDeleted?.Invoke(this, oPsnOrderHistoryItem);
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                // A reply containing " Error! " is shown to the user verbatim; any
                                // other failure reply is replaced by the generic delete-error
                                // message.
                                if (sGroupBuyData.Contains(" Error! "))
                                {
                                    await DisplayAlert(AppResources.Warning, sGroupBuyData, AppResources.Confirm);
                                }
                                else
                                {
                                    await DisplayAlert(AppResources.Warning, AppResources.DeleteError, AppResources.Confirm);
                                }
                            }
                        }
                    })
                });
            }
        }
        /// <summary>
        /// Thin wrapper over the platform service; the caller expects an array with the score first
        /// and the comment text second.
        /// </summary>
        object[] GetComment(wbsLoginItem loginItem, PsnOrderHistoryItem oPsnOrderHistoryItem)
        {
            return DependencyService.Get<FuncInterface>().GetComment(loginItem, oPsnOrderHistoryItem);
        }

        /// <summary>
        /// A public delegate field rather than an event, so outside code can replace or invoke it
        /// as well as subscribe; it is raised only by the cancel command after a successful cancel.
        /// </summary>
        public EventHandler<PsnOrderHistoryItem> ProductDeleted;

        /// <summary>
        /// Set once in the constructor and read by OnSaveButton and the cancel command to identify
        /// the order line in their service calls.
        /// </summary>
        PsnOrderHistoryItem psnOrderHistoryItem;
        string vendorId;
        string prodName;
        int fromRowCode;
        string billNo;
        string personId;
        string orderTime;
        Editor editor;

        /// <summary>
        /// Runs when the save button is tapped, which can only happen on a "Hist" page where the
        /// comment section was shown.
        /// </summary>
        async void OnSaveButton(object sender, EventArgs e)
        {
            var answer = await DisplayAlert(AppResources.Remind, AppResources.SaveModify, AppResources.Yes, AppResources.No);
            if (answer)
            {
                // Sends the editor's current text with the identifying fields from the constructor
                // and a literal 0; nothing is done with the call's result and no message follows.
                DependencyService.Get<FuncInterface>().UpdComment(wbsLoginItem, psnOrderHistoryItem, vendorId, prodName, fromRowCode, billNo, personId, orderTime, 0, editor.Text);
            }
        }
    }
}
