/*
 * Shows the list of group-buy orders that can be placed. The list is fetched as XML through the
 * dependency service and rebuilt into list rows. The constructor loads it once, and
 * pull-to-refresh, RefreshTime and the detail page's ordered event each reload it; every path ends
 * in listViewRefresh, which replaces xStore and the page Content. OnAppearing runs the login check
 * on a worker thread. On success it runs a version check that may alert, store iDbversion and send
 * the device token; on failure it maps the error text to an alert, then logs out or returns to the
 * login page.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace RenveTra
{
    public class BuyPage : BasePage
    {
        ListView listView;

        /// <summary>
        /// The field is reassigned in OnAppearing and read by Login on a worker thread. The
        /// constructor, RefreshTime and OnProductDetailOrdered declare their own local oLogin,
        /// which hides this field.
        /// </summary>
        wbsLoginItem oLogin = new wbsLoginItem();
        /// <summary>
        /// Each reload assigns a new collection rather than clearing this one, and listViewRefresh
        /// binds a new ListView to that new instance.
        /// </summary>
        ObservableCollection<CanOrderListItem> xStore = new ObservableCollection<CanOrderListItem>();

        /// <summary>
        /// Holds the raw XML of the last load, before XmlForClass extracts the list, and
        /// RefreshTime sends it back as the only parameter of its ReFreshTime call.
        /// </summary>
        String sGroupBuyDataOriginal = string.Empty;

        public BuyPage()
        {
            Title = AppResources.BuyPage;
            Padding = new Thickness(0, 10);

            xStore = new ObservableCollection<CanOrderListItem>();
            string sGroupBuyData = string.Empty;

            wbsLoginItem oLogin = this.ChangeClass();
            object[] wParams = new object[] { };
            // The first load runs synchronously in the constructor, so the page is not built until
            // GetXmlData returns.
            sGroupBuyData = DependencyService.Get<FuncInterface>().GetXmlData(oLogin, "GetCanOrderAppEx", wParams, true, 0);

            listViewRefresh(sGroupBuyData);

        }

        protected override async void OnAppearing()
        {
            oLogin = ChangeClass();

            // The result array is read by position: [0] is whether login succeeded, [1] is whether
            // a failure should be reported, and [2] is the error text.
            var result = (object[])await Task.Run(() => Login());

            bool loginResult = Convert.ToBoolean(result[0]);
            bool systemCheck = Convert.ToBoolean(result[1]);
            string error = Convert.ToString(result[2]);

            // The kept-password state is true only when login succeeded and PassKeep is set, and
            // both oLogin and LoginItem get the same value before WriteParaLogin stores it.
            if (loginResult == true && oLogin.PassKeep == true)
            {
                oLogin.IsPass = true;
                LoginItem.IsPass = true;
            }
            else
            {
                oLogin.IsPass = false;
                LoginItem.IsPass = false;
            }

            await DependencyService.Get<FuncInterface>().WriteParaLogin(oLogin);


            if (loginResult == true)
            {
                // While OpenFlag is true, the version check is skipped, so it cannot start twice
                // from overlapping appearances.
                if (OpenFlag == false)
                {
                    OpenFlag = true;
                    object[] wParams = new object[] { 1001 };
                    // The reply is read by index: [0] is the server version text, [1] the database
                    // version, [2] a flag whose false value shows the message in [4], and [3] the
                    // account flag.
                    object[] obj = (object[])DependencyService.Get<FuncInterface>().CheckAppVersion(oLogin, "CheckAppVersion", wParams, false);


                    if (Convert.ToString(obj[0]) != "")
                    {
                        // The server version arrives with a "TB" prefix, which is stripped before
                        // it is compared as a number with iServerVer.
                        var iServer = Convert.ToInt32(Convert.ToString(obj[0]).Replace("TB", ""));
                        // Only an exact match goes on to the account checks; for example,
                        // iServerVer 20170301 and a reply of "TB20170301" compare equal.
                        if (iServerVer == iServer)
                        {
                            if (!Convert.ToBoolean(obj[2]))
                            {
                                await DisplayAlert(AppResources.Warning, Convert.ToString(obj[4]), AppResources.Confirm);
                            }
                            else
                            {
                                if (!Convert.ToBoolean(obj[3]))
                                {
                                    await DisplayAlert(AppResources.Warning, AppResources.AccountFail, AppResources.Confirm);

                                }
                                else
                                {
                                    iDbversion = Convert.ToInt32(obj[1]);

                                    await DependencyService.Get<FuncInterface>().WriteParaLogin(oLogin);

                                    wbsLoginItem osLogin = ChangeClass();

                                    // The token is sent with the app name and true as the call's
                                    // parameters.
                                    object[] sParams = new object[] { "RenveTra", AzureKey.deviceToken, true };
                                    DependencyService.Get<FuncInterface>().UpdateDeviceToken(osLogin, "EipAppInfo", "UpdateDeviceToken", sParams, false);

                                    // The password is blanked after both WriteParaLogin calls, so
                                    // the blank value is not the one written here.
                                    if (oLogin.PassKeep == false)
                                    {
                                        oLogin.Password = "";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A newer server version always alerts with CheckVer. A newer app
                            // version alerts with CheckVer1 only when either number is below
                            // 20170116. For example, app 20170301 with server 20170201 gives no
                            // alert, and app 20170301 with server 20161201 alerts.
                            if (iServerVer < iServer)
                            {
                                await DisplayAlert(AppResources.Warning, AppResources.CheckVer, AppResources.Confirm);
                            }
                            else
                            {
                                if (iServerVer > iServer && (iServerVer < 20170116 || iServer < 20170116))
                                {
                                    await DisplayAlert(AppResources.Warning, AppResources.CheckVer1, AppResources.Confirm);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no server version text, only the database version in [1] is taken,
                        // and only when it is not empty.
                        if (Convert.ToString(obj[1]) != "")
                        {
                            iDbversion = Convert.ToInt32(obj[1]);
                        }
                    }
                    OpenFlag = false;
                }
            }
            else
            {
                // When systemCheck is false, a failed login shows nothing and the page stays as it
                // is. Otherwise the error text is matched in order, and the first match wins.
                if (systemCheck == true)
                {
                    // Both password exceptions log out with code 4. A connection-refused error
                    // (ErrorCode:10061) and any other text send the user back to the login page
                    // instead.
                    if (error.Contains("PasswordRemindChangeException"))
                    {
                        await DisplayAlert(AppResources.Warning, AppResources.LoginError_2, AppResources.Confirm);
                        CurrRenveTra.Logout(4);
                    }
                    else
                    {
                        if (error.Contains("InitialPasswordException"))
                        {
                            await DisplayAlert(AppResources.Warning, AppResources.LoginError_3, AppResources.Confirm);
                            CurrRenveTra.Logout(4);
                        }
                        else
                        {
                            if (error.Contains("ErrorCode:10061"))
                            {
                                await DisplayAlert(AppResources.Warning, AppResources.Err_Connection2, AppResources.Confirm);
                                CurrRenveTra.ShowLoginPage();
                            }
                            else
                            {
                                // The text is split on both CR and LF, so msg[0] is everything
                                // before the first line break; empty error text gives an empty
                                // alert message.
                                string[] msg = error.Split(Environment.NewLine.ToCharArray());
                                await DisplayAlert(AppResources.Warning, msg[0], AppResources.Confirm);
                                CurrRenveTra.ShowLoginPage();
                            }
                        }
                    }
                }
            }

            base.OnAppearing();
        }

        /// <summary>
        /// There is no await here, so LoginFlag runs synchronously inside the Task.Run worker, and
        /// its return value becomes the task's result.
        /// </summary>
        private async Task<object> Login()
        {
            return DependencyService.Get<FuncInterface>().LoginFlag(oLogin);
        }

        /// <summary>
        /// It runs synchronously in the same way, and the GetXmlData string becomes the task's
        /// result inside Task.Run.
        /// </summary>
        private async Task<string> LoadingGetCanOrderAppEx(wbsLoginItem owbsLoginItem, object[] wParams)
        {
            return DependencyService.Get<FuncInterface>().GetXmlData(owbsLoginItem, "GetCanOrderAppEx", wParams, true, 0);
        }

        public void listViewRefresh(string sGroupBuyData)
        {
            xStore = new ObservableCollection<CanOrderListItem>();
            sGroupBuyDataOriginal = sGroupBuyData;

            // The error alert is not awaited, so parsing goes on. XmlForClass then decides whether
            // rows or the no-data label are shown.
            if (sGroupBuyData.Contains(" Error! "))
            {
                DisplayAlert(AppResources.Warning, sGroupBuyData, AppResources.Confirm);
            }

            // An empty string after extraction selects the no-data label branch.
            sGroupBuyData = XmlForClass(sGroupBuyData, "CanOrderList", true);


            if (sGroupBuyData != string.Empty)
            {
                TextReader reader = new StringReader(sGroupBuyData);
                List<CanOrderList> canOrderList = (List<CanOrderList>)(new XmlSerializer(typeof(List<CanOrderList>))).Deserialize(reader);

                for (int i = 0; i < canOrderList.Count; i++)
                {
                    bool isPersonQty = Convert.ToDouble(canOrderList[i].PsnSum) > 0;

                    string countDown = string.Empty;
                    string countDownUnits = string.Empty;
                    // The countdown uses the largest non-zero unit. For example, DD "0" and HH "5"
                    // give "5" with AppResources.Hour. When all three are zero, both strings stay
                    // empty.
                    if (Convert.ToInt32(canOrderList[i].DD) != 0)
                    {
                        countDown = canOrderList[i].DD;
                        countDownUnits = AppResources.Day;
                    }
                    else
                    {
                        if (Convert.ToInt32(canOrderList[i].HH) != 0)
                        {
                            countDown = canOrderList[i].HH;
                            countDownUnits = AppResources.Hour;
                        }
                        else
                        {
                            if (Convert.ToInt32(canOrderList[i].MM) != 0)
                            {
                                countDown = canOrderList[i].MM;
                                countDownUnits = AppResources.Min;
                            }
                        }
                    }

                    string DirPos = canOrderList[i].Dir;


                    String storeImageFileName;
                    if (canOrderList[i].PicFullName == null || canOrderList[i].PicFullName == "")
                    {
                        storeImageFileName = "NoStoreImg.png";
                    }
                    else
                    {
                        // Pictures are loaded from a fixed upload folder under LoginItem.Url, and
                        // an empty or null name falls back to the bundled image.
                        storeImageFileName = LoginItem.Url + "/UpLoad/1001/" + canOrderList[i].PicFullName;
                    }

                    // StaT and FinT must start with eight yyyyMMdd digits; for example, "20170301"
                    // becomes "2017/03/01". Text shorter than eight characters throws
                    // ArgumentOutOfRangeException.
                    String SdateOrg = canOrderList[i].StaT.Substring(0, 4) + "/" + canOrderList[i].StaT.Substring(4, 2) + "/" + canOrderList[i].StaT.Substring(6, 2);
                    String EdateOrg = canOrderList[i].FinT.Substring(0, 4) + "/" + canOrderList[i].FinT.Substring(4, 2) + "/" + canOrderList[i].FinT.Substring(6, 2);

                    // PatternName is prefixed with its label resource, and IsHot must be text that
                    // Convert.ToBoolean accepts.
                    xStore.Add(new CanOrderListItem(storeImageFileName, canOrderList[i].BillNo, canOrderList[i].OrgPersonName, SdateOrg, EdateOrg, canOrderList[i].WebSite, canOrderList[i].GroupBuyName, AppResources.PatternName + canOrderList[i].PatternName, isPersonQty, canOrderList[i].TotalPsn, canOrderList[i].TotalQty, countDown, countDownUnits, Convert.ToBoolean(canOrderList[i].IsHot), canOrderList[i].VendorRemark, DirPos));
                }

                DataTemplate cellTemplate = new DataTemplate(typeof(BuyItemCell));

                // A new ListView with new handlers is built on every reload, and the old one is
                // dropped when Content is replaced.
                listView = new ListView
                {
                    ItemsSource = xStore,
                    ItemTemplate = cellTemplate,
                    IsPullToRefreshEnabled = true
                };

                listView.ItemSelected += async (sender, e) =>
                {
                    if (listView.SelectedItem != null)
                    {
                        // The item is read from the event arguments before selection is cleared.
                        // Clearing it raises ItemSelected again with null, which the check above
                        // ignores, and lets the same row be tapped again.
                        var CanOrderitem = (CanOrderListItem)e.SelectedItem;

                        listView.SelectedItem = null;


                        if (OpenFlag == false)
                        {
                            OpenFlag = true;

                            // 畫面遲滯，帶出　Loading...
                            UserDialogs.Instance.ShowLoading("Loading", MaskType.Clear);

                            var CanOrderDetailPage = new BuyDetailPage(CanOrderitem);

                            // Loading ... 結束
                            UserDialogs.Instance.HideLoading();

                            await Navigation.PushAsync(CanOrderDetailPage);

                            // The handler is attached after PushAsync returns, and an order placed
                            // on the detail page then reloads this list.
                            CanOrderDetailPage.ProductCanOrdered += OnProductDetailOrdered;
                            OpenFlag = false;
                        }
                    }
                };


                // The returned Task is discarded; ExecuteCommand turns off the refresh spinner
                // itself.
                listView.RefreshCommand = new Command(() =>
                    {
                        ExecuteCommand();
                    });


                listView.HasUnevenRows = true;

                this.Content = listView;
            }
            else
            {
                Label noDataLabel = new Label
                {
                    Text = AppResources.NoData,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.Gray,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };

                this.Content = noDataLabel;
            }
        }

        protected async Task ExecuteCommand()
        {
            wbsLoginItem owbsLoginItem = ChangeClass();
            object[] wParams = new object[] { };

            // Only the fetch runs on a worker thread. The page rebuild runs in the continuation
            // after the await.
            var sGroupBuyDataCmd = await Task.Run(() => LoadingGetCanOrderAppEx(owbsLoginItem, wParams));

            listViewRefresh(sGroupBuyDataCmd);
            // When the reload found data, listView here is the newly built list, not the one the
            // user pulled.
            listView.IsRefreshing = false;
        }

        /// <summary>
        /// Reloads through ReFreshTime with the last raw XML, then reports whether a row with
        /// exactly sBillNo is still listed. The loop stops at the first match, and an empty list
        /// returns false.
        /// </summary>
        public bool RefreshTime(string sBillNo)
        {
            xStore = new ObservableCollection<CanOrderListItem>();
            string sGroupBuyData = string.Empty;
            bool existFlag = false;

            wbsLoginItem oLogin = this.ChangeClass();
            object[] wParams = new object[] { sGroupBuyDataOriginal };
            sGroupBuyData = DependencyService.Get<FuncInterface>().GetXmlData(oLogin, "ReFreshTime", wParams, false, 0);

            listViewRefresh(sGroupBuyData);

            for (int i = 0; i < xStore.Count; i++)
            {
                if (xStore[i].BillNo == sBillNo)
                {
                    existFlag = true;
                    break;
                }
            }

            return existFlag;
        }

        /// <summary>
        /// Both arguments are ignored, and the full list is reloaded through GetCanOrderAppEx the
        /// same way the constructor loads it.
        /// </summary>
        void OnProductDetailOrdered(object sender, CanOrderListItem oCanOrderListItem)
        {
            xStore = new ObservableCollection<CanOrderListItem>();
            string sGroupBuyData = string.Empty;

            wbsLoginItem oLogin = ChangeClass();
            object[] wParams = new object[] { };
            sGroupBuyData = DependencyService.Get<FuncInterface>().GetXmlData(oLogin, "GetCanOrderAppEx", wParams, true, 0);

            listViewRefresh(sGroupBuyData);
        }
    }
}
