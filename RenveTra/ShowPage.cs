/*
 * Shows a scrollable list of order records fetched as XML from a remote service, in one of two
 * modes chosen by the tag passed to the constructor. Each time the page appears, OnAppearing
 * queries the service and deserializes the XML into PsnOrderHistory records. It turns each record
 * into a PsnOrderHistoryItem with an image path and formatted times, and binds the items to a
 * ListView. In "Hist" mode a More button in the footer fetches further pages of the same size and
 * appends them. Tapping a row pushes a ShowDetailPage, whose ProductDeleted event removes that row
 * through OnProductDetailDeleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.IO;
using Xamarin.Forms;

namespace RenveTra
{
    public class ShowPage : BasePage
    {
        /// <summary>
        /// Bound as the ListView's ItemsSource, so adding or removing items here updates the list
        /// on screen; OnProductDetailDeleted also works on it after the page is built.
        /// </summary>
        ObservableCollection<PsnOrderHistoryItem> xProduct = new ObservableCollection<PsnOrderHistoryItem>();
        /// <summary>
        /// Compared only with "List" and "Hist". It picks the query filter, paging and title; any
        /// other value sends an empty parameter array and sets no title.
        /// </summary>
        string FromTag;
        public ShowPage(string sTag)
        {
            FromTag = sTag;
        }
        protected async override void OnAppearing()
        {
            // Rebuilt on every appearance, so returning from the detail page reloads the list
            // starting from the first page.
            xProduct = new ObservableCollection<PsnOrderHistoryItem>();
            // Paging state captured by the More command below. The first press moves RowStart from
            // 1 to 21 and asks for the next 20 rows.
            int RowStart = 1;
            int RowStep = 20;
            string sGroupBuyData = string.Empty;

            object[] wParams = new object[] { };
            wbsLoginItem owbsLoginItem = ChangeClass();

            if (FromTag == "List")
            {
                string dtS = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
                // Keeps only records whose StaT to FinT window contains the current UTC time. Both
                // are compared as 14-digit yyyyMMddHHmmss strings, which sort the same way as the
                // times they encode.
                wParams = new object[] { "StaT<='" + dtS + "' and FinT>='" + dtS + "'", "OrderTime Desc", 0, 0, true };
            }
            else if (FromTag == "Hist")
            {
                wParams = new object[] { "", "OrderTime Desc", RowStart, RowStep, true };
            }
            // Task.Run moves the service call off the UI thread; LoadingGetOrderRecordAppEx
            // contains no await, so calling it directly would block.
            sGroupBuyData = await Task.Run(() => LoadingGetOrderRecordAppEx(owbsLoginItem, wParams));
            if (sGroupBuyData.Contains(" Error! "))
            {
                // Only warns; the text still goes through XmlForClass below, which decides whether
                // anything is shown.
                await DisplayAlert(AppResources.Warning, sGroupBuyData, AppResources.Confirm);
            }
            sGroupBuyData = XmlForClass(sGroupBuyData, "PsnOrderHistory");

            if (sGroupBuyData != string.Empty)
            {
                TextReader trGroupBuyData = new StringReader(sGroupBuyData);
                XmlSerializer serializer = new XmlSerializer(typeof(List<PsnOrderHistory>));
                List<PsnOrderHistory> oPsnOrderHistory = (List<PsnOrderHistory>)serializer.Deserialize(trGroupBuyData);
                // A separate copy is needed because the More command reassigns oPsnOrderHistory to
                // each new page. This list keeps every loaded record for the selection lookup.
                List<PsnOrderHistory> oLoadedHistory = new List<PsnOrderHistory>(oPsnOrderHistory);

                for (int iLoop = 0; iLoop < oPsnOrderHistory.Count; iLoop++)
                {
                    string sProImg;
                    // Records without a picture fall back to a bundled image; the others get a URL
                    // built from the server base URL and the file name.
                    if (oPsnOrderHistory[iLoop].PicFullName == null || oPsnOrderHistory[iLoop].PicFullName == "")
                    {
                        sProImg = "NoProdImg.png";
                    }
                    else
                    {
                        sProImg = LoginItem.Url + "/UpLoad/1001/" + oPsnOrderHistory[iLoop].PicFullName;
                    }

                    // OrderTime and FinT must be exact 14-digit timestamps, or ParseExact throws.
                    // Both are moved 8 hours forward before display.
                    DateTime dtOrder = DateTime.ParseExact(oPsnOrderHistory[iLoop].OrderTime, "yyyyMMddHHmmss", null, DateTimeStyles.AllowWhiteSpaces).AddHours(8);
                    DateTime dtFin = DateTime.ParseExact(oPsnOrderHistory[iLoop].FinT, "yyyyMMddHHmmss", null, DateTimeStyles.AllowWhiteSpaces).AddHours(8);
                    // Reformats the shifted time by slicing its 14-digit string. Characters 0-3,
                    // 4-5 and 6-7 become the date parts joined by slashes, and 8-9 and 10-11
                    // become hours and minutes; seconds are dropped and a localized suffix is
                    // appended.
                    string sTmpOrderDt = dtOrder.ToString("yyyyMMddHHmmss").Substring(0, 4) + "/" + dtOrder.ToString("yyyyMMddHHmmss").Substring(4, 2) + "/" + dtOrder.ToString("yyyyMMddHHmmss").Substring(6, 2) + " " + dtOrder.ToString("yyyyMMddHHmmss").Substring(8, 2) + ":" + dtOrder.ToString("yyyyMMddHHmmss").Substring(10, 2) + AppResources.sOrderTime;
                    string sTmpOrderFT = dtFin.ToString("yyyyMMddHHmmss").Substring(0, 4) + "/" + dtFin.ToString("yyyyMMddHHmmss").Substring(4, 2) + "/" + dtFin.ToString("yyyyMMddHHmmss").Substring(6, 2) + " " + dtFin.ToString("yyyyMMddHHmmss").Substring(8, 2) + ":" + dtFin.ToString("yyyyMMddHHmmss").Substring(10, 2) + AppResources.sOrderStop;

                    // For database version 830 the row identifier is taken from FromRowCode, so
                    // the FromRowId on the item and on the stored record is what the selection
                    // lookup compares.
                    if (BasePage.iDbversion == 830)
                    {
                        oPsnOrderHistory[iLoop].FromRowId = oPsnOrderHistory[iLoop].FromRowCode;
                    }
                    xProduct.Add(new PsnOrderHistoryItem(sProImg, oPsnOrderHistory[iLoop].BillNo, oPsnOrderHistory[iLoop].ProdName, oPsnOrderHistory[iLoop].VendorName, oPsnOrderHistory[iLoop].Quantity, oPsnOrderHistory[iLoop].Money, oPsnOrderHistory[iLoop].OrderTime, sTmpOrderDt, sTmpOrderFT, oPsnOrderHistory[iLoop].FromRowId, oPsnOrderHistory[iLoop].ProdSummary, oPsnOrderHistory[iLoop].PsnLimit, oPsnOrderHistory[iLoop].Summary, oPsnOrderHistory[iLoop].Price));
                }

                DataTemplate dt = new DataTemplate(typeof(ShowItemCell));
                ListView lv = new ListView
                {
                    ItemTemplate = dt,
                    ItemsSource = xProduct,
                };

                // This handler searches every page loaded so far, so a row of the first page is
                // still found after More has run.
                lv.ItemSelected += async (sender, e) =>
                {
                    // Setting SelectedItem to null below fires this event again with no selection,
                    // and this return ignores that second call.
                    if (lv.SelectedItem == null)
                        return;
                    var ProductItem = (PsnOrderHistoryItem)e.SelectedItem;
                    // Clearing the selection lets the same row be tapped again later.
                    lv.SelectedItem = null;
                // OpenFlag stops a second tap from pushing another detail page while a push is
                // still running. It is cleared once PushAsync completes.
                if (OpenFlag == false)
                    {
                        OpenFlag = true;
                        var historyRecord = oLoadedHistory.Find(x => (x.BillNo == ProductItem.BillNo) && (x.FromRowId == ProductItem.FromRowId));
                        var detailPage = new ShowDetailPage(owbsLoginItem, ProductItem, FromTag, historyRecord);

                        await Navigation.PushAsync(detailPage);
                        // Deletions made on the detail page come back through this event and
                        // remove the row from xProduct.
                        detailPage.ProductDeleted += OnProductDetailDeleted;
                        OpenFlag = false;

                    }
                };
                lv.HasUnevenRows = true;
                Button MoreBtn = new Button
                {
                    Text = AppResources.More,
                    TextColor = Color.FromHex("ffa000"),
                    BackgroundColor = Color.Transparent,
                    Command = new Command(() =>
                    {
                        // Steps through the server's rows in blocks of RowStep: 1, 21, 41 and so
                        // on.
                        RowStart = RowStart + RowStep;
                        wParams = new object[] { "", "OrderTime Desc", RowStart, RowStep, true };
                        sGroupBuyData = DependencyService.Get<FuncInterface>().GetXmlData(owbsLoginItem, "GetOrderRecordAppEx", wParams);
                        if (sGroupBuyData.Contains(" Error! "))
                        {
                            DisplayAlert(AppResources.Warning, sGroupBuyData, AppResources.Confirm);
                        }

                        sGroupBuyData = XmlForClass(sGroupBuyData, "PsnOrderHistory");

                        if (sGroupBuyData != string.Empty)
                        {
                            trGroupBuyData = new StringReader(sGroupBuyData);
                            serializer = new XmlSerializer(typeof(List<PsnOrderHistory>));
                            oPsnOrderHistory = (List<PsnOrderHistory>)serializer.Deserialize(trGroupBuyData);
                            // Appended before the loop so the selection handler can find rows from
                            // this page.
                            oLoadedHistory.AddRange(oPsnOrderHistory);

                            for (int iLoop = 0; iLoop < oPsnOrderHistory.Count; iLoop++)
                            {
                                string sProImg;
                                if (oPsnOrderHistory[iLoop].PicFullName == null || oPsnOrderHistory[iLoop].PicFullName == "")
                                {
                                    sProImg = "NoProdImg.png";
                                }
                                else
                                {
                                    sProImg = LoginItem.Url + "/UpLoad/1001/" + oPsnOrderHistory[iLoop].PicFullName;
                                }

                                DateTime dtOrder = DateTime.ParseExact(oPsnOrderHistory[iLoop].OrderTime, "yyyyMMddHHmmss", null, DateTimeStyles.AllowWhiteSpaces).AddHours(8);
                                DateTime dtFin = DateTime.ParseExact(oPsnOrderHistory[iLoop].FinT, "yyyyMMddHHmmss", null, DateTimeStyles.AllowWhiteSpaces).AddHours(8);
                                string sTmpOrderDt = dtOrder.ToString("yyyyMMddHHmmss").Substring(0, 4) + "/" + dtOrder.ToString("yyyyMMddHHmmss").Substring(4, 2) + "/" + dtOrder.ToString("yyyyMMddHHmmss").Substring(6, 2) + " " + dtOrder.ToString("yyyyMMddHHmmss").Substring(8, 2) + ":" + dtOrder.ToString("yyyyMMddHHmmss").Substring(10, 2) + AppResources.sOrderTime;
                                string sTmpOrderFT = dtFin.ToString("yyyyMMddHHmmss").Substring(0, 4) + "/" + dtFin.ToString("yyyyMMddHHmmss").Substring(4, 2) + "/" + dtFin.ToString("yyyyMMddHHmmss").Substring(6, 2) + " " + dtFin.ToString("yyyyMMddHHmmss").Substring(8, 2) + ":" + dtFin.ToString("yyyyMMddHHmmss").Substring(10, 2) + AppResources.sOrderStop;

                                if (BasePage.iDbversion == 830)
                                {
                                    oPsnOrderHistory[iLoop].FromRowId = oPsnOrderHistory[iLoop].FromRowCode;
                                }
                                xProduct.Add(new PsnOrderHistoryItem(sProImg, oPsnOrderHistory[iLoop].BillNo, oPsnOrderHistory[iLoop].ProdName, oPsnOrderHistory[iLoop].VendorName, oPsnOrderHistory[iLoop].Quantity, oPsnOrderHistory[iLoop].Money, oPsnOrderHistory[iLoop].OrderTime, sTmpOrderDt, sTmpOrderFT, oPsnOrderHistory[iLoop].FromRowId, oPsnOrderHistory[iLoop].ProdSummary, oPsnOrderHistory[iLoop].PsnLimit, oPsnOrderHistory[iLoop].Summary, oPsnOrderHistory[iLoop].Price));
                            }
                        }
                        // A page shorter than RowStep is taken as the last one, so the More button
                        // is removed from the footer.
                        if (oPsnOrderHistory.Count < RowStep)
                        {
                            lv.Footer = null;

                        }
                    })
                };

                if (FromTag == "List")
                {
                    this.Title = AppResources.ListPage;
                }
                else if (FromTag == "Hist")
                {
                    this.Title = AppResources.HistPage;

                    // The More button appears only in Hist mode, and only when the first page was
                    // full at 20 rows; List mode never pages.
                    if (oPsnOrderHistory.Count >= RowStep)
                    {
                        lv.Footer = MoreBtn;

                    }

                }
                Content = lv;
            }
            else
            {
                // Shown when XmlForClass returned an empty string.
                Label NoDataLabel = new Label
                {
                    Text = AppResources.NoData,
                    TextColor = Color.Gray,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                };
                Content = NoDataLabel;
            }

            Padding = new Thickness(0, 10);
            base.OnAppearing();
        }

        /// <summary>
        /// Returns the raw XML text. Callers treat any result containing " Error! " as a failure
        /// message to show the user.
        /// </summary>
        private async Task<string> LoadingGetOrderRecordAppEx(wbsLoginItem owbsLoginItem, object[] wParams)
        {
            return DependencyService.Get<FuncInterface>().GetXmlData(owbsLoginItem, "GetOrderRecordAppEx", wParams);
        }

        private void OnProductDetailDeleted(object sender, PsnOrderHistoryItem oPsnOrderHistoryItem)
        {
            // IndexOf returns -1 when the item is not in the current list, and then nothing is
            // removed.
            int idx = xProduct.IndexOf(oPsnOrderHistoryItem);
            if (idx != -1)
                xProduct.RemoveAt(idx);
        }
    }
}
