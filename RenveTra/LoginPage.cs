/*
 * Builds the login screen (a culture-dependent logo, account and password entries, a login button
 * and a settings toolbar item) and drives the sign-in flow. When the page appears, GetEntryValue
 * fills the fields from stored login parameters and, depending on iLoginViews, may open the
 * setting page. On login, the fields go into LoginItem, LoginFlag runs on a background task and
 * returns an object array, the outcome is saved with WriteParaLogin, and a version check follows.
 * Only after that check are the device token updated and HomePage pushed; failures show alerts and
 * then go to CurrRenveTra or the setting page.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace RenveTra
{
    public class LoginPage : BasePage
    {
        /// <summary>
        /// Both entries are read on login and written from stored parameters and from the
        /// SettingPage event.
        /// </summary>
        Entry txtID;
        Entry txtPW;
        ScrollView scvLogin;
        /// <summary>
        /// Rebuilt by ChangeClass() on each login and on an empty-account appearance, then passed
        /// to LoginFlag, CheckAppVersion and WriteParaLogin.
        /// </summary>
        wbsLoginItem oLogin = new wbsLoginItem();
        /// <summary>
        /// Chooses GetEntryValue's branch: 0 clears the password, 1 opens the setting page, 2 warns
        /// about a remembered password; other values add nothing.
        /// </summary>
        private int iLoginViews = 2;
        public LoginPage(int iViews = 2)
        {
            //版本號
            var version = DependencyService.Get<DeviceInterface>().GetAppVersion();
            this.Title = "Version: " + version;

            iLoginViews = iViews;

            Image large_logo = new Image
            {
                HorizontalOptions = LayoutOptions.Start
            };
            // Any culture other than zh-CN, including unknown ones, falls back to title_CHT.png.
            switch (DependencyService.Get<FuncInterface>().GetCurrentCultureInfo())
            {
                case "zh-TW":
                    large_logo.Source = ImageSource.FromFile("title_CHT.png");
                    break;
                case "zh-CN":
                    large_logo.Source = ImageSource.FromFile("title_CHS.png");
                    break;
                default:
                    large_logo.Source = ImageSource.FromFile("title_CHT.png");
                    break;
            }

            // Create login box
            Label lblID = new Label { Text = AppResources.Account, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            lblID.TextColor = Color.FromHex("#7B7B7B");
            txtID = new Entry { Placeholder = AppResources.EnterAccount, };

            Label lblPW = new Label { Text = AppResources.Password, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            lblPW.TextColor = Color.FromHex("#7B7B7B");
            txtPW = new Entry { Placeholder = AppResources.EnterPassword, IsPassword = true };

            Button btnLogin = new Button { Text = AppResources.Login, TextColor = Color.White, BackgroundColor = Color.FromHex("#FFA000"), FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };

            StackLayout BtnLayout = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 0),
                Children = { btnLogin }
            };
            btnLogin.Clicked += LoginButton_Clicked;

            // The Auto column sizes to the labels and the star column gives the entries the
            // remaining width; row 0 is the account, row 1 the password.
            var loginLayoutGrid = new Grid
            {
                Padding = 20,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Children =
                {
                    {lblID, 0, 0},
                    {lblPW, 0, 1},
                    {txtID, 1, 0},
                    {txtPW, 1, 1}
                }
            };

            // Add the setting button to the toolbar.
            ToolbarItems.Add(new ToolbarItem
            {
                Icon = "setting.png",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(async () => await LoadSettingPage())
            });

            // Device.OnPlatform takes iOS, Android and WinPhone values, so the top padding is 20
            // on iOS and 10 elsewhere.
            scvLogin = new ScrollView
            {
                Padding = new Thickness(10, Device.OnPlatform(20, 10, 10), 10, 5),
                Content = new StackLayout
                {
                    Children = { large_logo, loginLayoutGrid, BtnLayout }
                }
            };
            // Kept in a field so the click handler can put it back as Content after navigation or
            // alerts.
            Content = scvLogin;
        }


        async void LoginButton_Clicked(object sender, EventArgs e)
        {
            // Only the password is checked for emptiness; an empty account still goes through to
            // LoginFlag.
            if (string.IsNullOrEmpty(txtPW.Text))
            {
                await DisplayAlert(AppResources.Warning, AppResources.PasswordEmptyError, AppResources.Confirm);
            }
            else
            {
                bool loginResult = false, systemCheck = false;
                String error;
                // LoginItem is set before oLogin is rebuilt, so ChangeClass runs after the new
                // account and password are in place.
                LoginItem.Account = txtID.Text;
                LoginItem.Password = txtPW.Text;
                oLogin = ChangeClass();
                UserDialogs.Instance.ShowLoading("Loading", MaskType.Black);

                //登入更新token

                var loginTask = Task.Run<object>(() =>
                {
                    return Login();
                });

                // Index 0 is login success, 1 a system-check flag and 2 the error text; all three
                // are converted with Convert, so null entries become false or empty.
                object[] loginResultArray = (object[])(await loginTask);

                loginResult = Convert.ToBoolean(loginResultArray[0]);
                systemCheck = Convert.ToBoolean(loginResultArray[1]);
                error = Convert.ToString(loginResultArray[2]);

                // IsPass is stored as true only when login succeeded and PassKeep is set;
                // GetEntryValue later refills the password only when both flags are true.
                if (loginResult && oLogin.PassKeep)
                {
                    oLogin.IsPass = true;
                    LoginItem.IsPass = true;
                }
                else
                {
                    oLogin.IsPass = false;
                    LoginItem.IsPass = false;
                }


                // Saved whatever the outcome, so a failed login also clears the stored IsPass.
                await DependencyService.Get<FuncInterface>().WriteParaLogin(oLogin);

                UserDialogs.Instance.HideLoading();


                if (loginResult)
                {
                    // OpenFlag is true from here until the version check ends. While it is set, a
                    // second successful login skips the check and the navigation.
                    if (OpenFlag)
                    {
                        Content = scvLogin;
                        return;
                    }
                    OpenFlag = true;

                    object[] oPrm = { 1001 };
                    // oRt holds the server version text at index 0, the database version at 1, a
                    // boolean at 2, account availability at 3 and a message at 4.
                    object[] oRt = (object[])DependencyService.Get<FuncInterface>().CheckAppVersion(this.oLogin, "CheckAppVersion", oPrm, false);

                    if (Convert.ToString(oRt[0]) != "")
                    {
                        // The "TB" prefix is stripped before parsing, e.g. "TB20170201" gives
                        // 20170201. If the versions differ and either is below 20170116, CheckVer
                        // is shown when iServerVer is lower and CheckVer1 when it is higher.
                        int iServer = Convert.ToInt32(Convert.ToString(oRt[0]).Replace("TB", ""));
                        // iServerVer < WebAPI版  iServer < API
                        if (iServerVer != iServer && (iServerVer < 20170116 || iServer < 20170116))
                        {
                            // apk < WebAPI
                            if (iServerVer < iServer)
                            {
                                await DisplayAlert(AppResources.Warning, AppResources.CheckVer, AppResources.Confirm);
                            }
                            // apk > WebAPI
                            else if (iServerVer > iServer)
                            {
                                await DisplayAlert(AppResources.Warning, AppResources.CheckVer1, AppResources.Confirm);
                            }
                        }
                        else
                        {
                            // This else is reached when the versions are equal or both are at
                            // least 20170116. So oRt[4] is shown only when oRt[2] is false and
                            // both versions are equal and below 20170116.
                            if (!Convert.ToBoolean(oRt[2]) && !(iServerVer >= 20170116 && iServer >= 20170116))
                            {
                                await DisplayAlert(AppResources.Warning, Convert.ToString(oRt[4]), AppResources.Confirm);
                            }
                            else
                            {
                                //判斷帳號是否可用
                                if (!Convert.ToBoolean(oRt[3]))
                                {
                                    await DisplayAlert(AppResources.Warning, AppResources.AccountFail, AppResources.Confirm);
                                }
                                else
                                {
                                    // The database version is stored and the parameters saved
                                    // again before the device token update and navigation.
                                    BasePage.iDbversion = Convert.ToInt32(oRt[1]);
                                    await DependencyService.Get<FuncInterface>().WriteParaLogin(oLogin);

                                    wbsLoginItem ItemDevice = ChangeClass();
                                    // Sent to UpdateDeviceToken as the app name, the current
                                    // device token and true.
                                    object[] oPrmDevice = { "RenveTra", AzureKey.deviceToken, true };
                                    DependencyService.Get<FuncInterface>().UpdateDeviceToken(
                                    ItemDevice, "EipAppInfo", "UpdateDeviceToken", oPrmDevice, false);//呼叫Server WebAPI更新裝置Token
                                    await Navigation.PushModalAsync(new HomePage());

                                    // Once HomePage has been pushed, the typed password is cleared
                                    // unless it is to be kept.
                                    if (!oLogin.PassKeep)
                                    {
                                        txtPW.Text = "";
                                        oLogin.Password = "";
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no server version text, only the database version is updated; no
                        // navigation happens.
                        if (Convert.ToString(oRt[1]) != "")
                            BasePage.iDbversion = Convert.ToInt32(oRt[1]);
                    }
                    // Clearing the flag lets the next successful login run the version check
                    // again.
                    OpenFlag = false;
                }
                else if (systemCheck)
                {

                    // The error text is matched by substring; the two password exceptions call
                    // Logout(4), while the other cases show the login page again.
                    if (error.Contains("PasswordRemindChangeException"))
                    {
                        await DisplayAlert(AppResources.Warning, AppResources.LoginError_2, AppResources.Confirm);
                        CurrRenveTra.Logout(4);  //清除 config / login.txt 
                    }
                    else if (error.Contains("InitialPasswordException"))
                    {
                        await DisplayAlert(AppResources.Warning, AppResources.LoginError_3, AppResources.Confirm);
                        CurrRenveTra.Logout(4);  //清除 config / login.txt 
                    }
                    else if (error.Contains("ErrorCode:10061"))
                    {
                        await DisplayAlert(AppResources.Warning, AppResources.Err_Connection2, AppResources.Confirm);
                        CurrRenveTra.ShowLoginPage();
                    }
                    else
                    {
                        // Splitting on each character of Environment.NewLine keeps only the first
                        // line, e.g. "Timeout\r\ndetails" shows "Timeout".
                        string[] errorarr = error.Split(Environment.NewLine.ToCharArray());
                        await DisplayAlert(AppResources.Warning, errorarr[0], AppResources.Confirm);
                        CurrRenveTra.ShowLoginPage();
                    }

                }
                else
                {
                    // If neither login success nor the system check is set, the user is sent to
                    // the setting page after the alert.
                    await DisplayAlert(AppResources.Warning, AppResources.LoginError, AppResources.Confirm);
                    await LoadSettingPage();
                }

                Content = scvLogin;
                error = null;
            }
        }

        //加入判斷登入是否成功
        async Task<object> Login()
        {
            // Returns LoginFlag's result directly; the click handler casts it to object[].
            return DependencyService.Get<FuncInterface>().LoginFlag(this.oLogin);
        }
        protected async override void OnAppearing()
        {
            // The fields are filled before base.OnAppearing runs.
            await GetEntryValue();
            base.OnAppearing();//畫面加載完成後執行程序
        }
        async Task GetEntryValue()
        {
            // Runs only while the account field is empty, so a page that already shows an account
            // keeps its typed values.
            if (txtID.Text == null || txtID.Text == "")
            {
                oLogin = ChangeClass();
                txtID.Text = oLogin.Account;

                if (oLogin.PassKeep && oLogin.IsPass)
                {
                    txtPW.Text = oLogin.Password;
                }

                // With no stored account either, the user must set one in the setting page.
                if (txtID.Text == null || txtID.Text == "")
                {
                    // Load the setting page.
                    await LoadSettingPage();
                }
                else
                {
                    if (iLoginViews == 0)//登入後鍵盤聚焦於密碼
                    {
                        txtPW.Text = "";
                    }
                    else if (iLoginViews == 1)//登出後帳號輸入框聚焦
                    {
                        await LoadSettingPage();
                    }
                    else if (iLoginViews == 2)//忘記密碼 
                    {
                        // A remembered password triggers LoginError_1, and IsPass is cleared and
                        // saved so the password is not refilled on the next appearance.
                        if (txtPW.Text != null && txtPW.Text != "" && oLogin.PassKeep && oLogin.IsPass)
                        {
                            await DisplayAlert(AppResources.Warning, AppResources.LoginError_1, AppResources.Confirm);
                            oLogin.IsPass = false;
                            LoginItem.IsPass = false;
                            await DependencyService.Get<FuncInterface>().WriteParaLogin(oLogin);
                        }
                    }
                }
            }
        }

        /**
        * 顯示設定登入頁面
        */
        async Task LoadSettingPage()
        {
            var settingPage = new SettingPage();
            await Navigation.PushModalAsync(settingPage);
            // PushModalAsync completes once the page is shown, so the handler is attached while
            // SettingPage is open. It reads LoginItem rather than the event argument e.
            settingPage.LoginSetting += (object sender, wbsLoginItem e) =>
            {
                txtID.Text = LoginItem.Account;
                if (LoginItem.PassKeep)
                {
                    txtPW.Text = LoginItem.Password;
                }
                else
                {
                    // When the password is not kept, both the entry and LoginItem.Password are
                    // emptied.
                    txtPW.Text = "";
                    LoginItem.Password = "";
                }

            };
        }
    }
}
