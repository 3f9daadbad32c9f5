/*
 * Builds a password change page with three masked entries and a save button. On save, it checks
 * the old password against a fresh copy of the login data from ChangeClass and checks that the two
 * new entries match. It then asks the FuncInterface service from DependencyService to change the
 * password. After a success reply, it stores the new password, signs in again on a worker thread,
 * compares the server's version with iServerVer, and writes the login data through WriteParaLogin.
 * It then either logs out or shows the login page. The entries are cleared after every attempt
 * that gets past the checks or fails one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using Acr.UserDialogs;

namespace RenveTra
{
	public class PwdModify : BasePage
    {
         /// <summary>
         /// Working copy of the login data; the constructor and every save replace it with the
         /// result of ChangeClass, so the password check uses current values.
         /// </summary>
         private wbsLoginItem oLogin = new wbsLoginItem();
        private Entry txtPwdOld, txtPwdNew, txtPwdNewCheck;

        public PwdModify()
        {
            #region Copy the LoginItem to oLogin for processing
            oLogin=ChangeClass();
            
            #endregion        
            
            Title = AppResources.PwdModify;
		   
		    var labPwdOld = new Label() 
            {   Text = AppResources.PwdOld + "：", 
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};

            var labPwdNew = new Label() 
            {   Text = AppResources.PwdNew + "：", 
                VerticalTextAlignment = TextAlignment.Center, 
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};
            
            var labPwdNewCheck = new Label() 
            {   Text = AppResources.PwdNewCheck + "：",
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};
            

            txtPwdOld = new Entry()
            {   Placeholder = AppResources.EnterPwdOld, 
                IsPassword = true, 
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

			txtPwdNew = new Entry()
            {   Placeholder = AppResources.EnterPwdNew, 
                IsPassword = true, 
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};

            txtPwdNewCheck = new Entry()
            {   Placeholder = AppResources.EnterPwdNewCheck, 
                IsPassword = true, 
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};
            

            var btnSave = new Button()
            {   Text = AppResources.SaveModify, 
                TextColor = Color.White, 
                BackgroundColor = Color.FromHex("#FFA000"), 
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) 
			};

            btnSave.Clicked += BtnSave_Clicked;

            // Three auto-height rows, one per field; the label column takes its content width and
            // the entry column takes the remaining width.
            var fieldGrid = new Grid()
            {   VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {   new RowDefinition  { Height = GridLength.Auto },
                    new RowDefinition  { Height = GridLength.Auto },
                    new RowDefinition  { Height = GridLength.Auto }
                  },
                ColumnDefinitions =
                {   new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Arguments are left, right, top and bottom grid lines, so each label sits in column 0
            // and each entry in column 1 of the same row.
            fieldGrid.Children.Add(labPwdOld, 0, 1, 0, 1);
            fieldGrid.Children.Add(labPwdNew, 0, 1, 1, 2);
            fieldGrid.Children.Add(labPwdNewCheck, 0, 1, 2, 3);
            fieldGrid.Children.Add(txtPwdOld, 1, 2, 0, 1);
            fieldGrid.Children.Add(txtPwdNew, 1, 2, 1, 2);
            fieldGrid.Children.Add(txtPwdNewCheck, 1, 2, 2, 3);
            
			// Device.OnPlatform gives a top padding of 10 on iOS and 0 on Android and Windows
			// Phone; the sides stay at 20.
			var stackBody = new StackLayout
            {   Padding = new Thickness(20, Device.OnPlatform(10, 0, 0), 20, 0),
                Children =
                {   fieldGrid
                }
            };

            var stackBtn = new StackLayout
            {   Padding = new Thickness(20, Device.OnPlatform(10, 0, 0), 20, 0),
                Children =
                {   btnSave
                }
            };

            var stackOuter = new StackLayout
            {   BackgroundColor = Color.White,
                Children =
                {   stackBody,
                    stackBtn
                }
            };

            Content = stackOuter;
        }

		protected override async void OnAppearing()
		{
		}


		async void BtnSave_Clicked(object sender, EventArgs e)
        {
            // Re-read before checking, so a password changed since the page was built is compared
            // rather than the one from construction time.
            oLogin = ChangeClass();
            if (txtPwdOld.Text != oLogin.Password)
            {
                // The resource text holds a "{0}" placeholder that is filled with the account
                // name.
                await DisplayAlert(AppResources.Warning, AppResources.Err_PwdModify.Replace("{0}", oLogin.Account), AppResources.Confirm);
                EntryEmpty();
            }
            else if (txtPwdNew.Text != txtPwdNewCheck.Text)
            {
                await DisplayAlert(AppResources.Warning, AppResources.Err_PwdModify2, AppResources.Confirm);
                EntryEmpty();
            }
            else
            {
                UserDialogs.Instance.ShowLoading("Loading", MaskType.Black);
                // The service receives the old password first and the new one second.
                object[] obj = { txtPwdOld.Text, txtPwdNew.Text };
                object[] objRet = (object[])DependencyService.Get<FuncInterface>().ChangePassword(oLogin, obj);
                // Element 0 of the reply is a status code: 0 shows the message in element 1, 1
                // means success, and any other value falls through so that only the entries are
                // cleared.
                switch (Convert.ToInt32(objRet[0]))
                {
                    case 0:
                        {
                            UserDialogs.Instance.HideLoading();
                            await DisplayAlert(AppResources.Warning, Convert.ToString(objRet[1]), AppResources.Confirm);
                            break;
                        }
                    case 1:
                    {
                        // Both copies take the new password, so the sign-in in CheckVersion uses
                        // it and the data written by WriteParaLogin holds it.
                        LoginItem.Password = txtPwdNew.Text;
                        oLogin.Password = txtPwdNew.Text;
                        try
                        {
                            await CheckVersion();
                        }
                        catch (Exception)
                        {
                            // The check failed, e.g. a version text that is not a number: as for an
                            // error reply in CheckVersion, the user signs in again.
                            UserDialogs.Instance.HideLoading();
                            await DisplayAlert(AppResources.Warning, AppResources.CheckVer1, AppResources.Confirm);
                            RenveTra.CurrRenveTra.ShowLoginPage();
                        }
                        // Runs after CheckVersion returns or its exception is handled, so the
                        // loading mask closes on either outcome.
                        UserDialogs.Instance.HideLoading();
                        break;
                    }
                    default: break;
                }
                // Clears the fields whether the change failed or succeeded.
                EntryEmpty();
            }
        }

        private async Task CheckVersion()
        {
            // Login runs on the thread pool; its reply is an object array whose element 0 is the
            // sign-in result.
            var loginData = await Task.Run(() => Login(oLogin));
            object[] loginResult = (object[])loginData;
            bool isLogin = Convert.ToBoolean(loginResult[0]);
            string loginMsg = Convert.ToString(loginResult[2]);
            // A failed sign-in skips the version check entirely and goes straight to the login
            // page.
            if (isLogin)
            {
                object[] obj = { 1001 };
                // The reply's element 0 is the server version text with a "TB" prefix, element 1
                // is a version string, elements 2 and 3 are flags that must both be true, and
                // element 4 is the message shown otherwise.
                object[] strRet = (object[])DependencyService.Get<FuncInterface>().CheckAppVersion(oLogin, "CheckAppVersion", obj, false);
                #region 驗證 App Version
                // An error reply carries this marker in element 0 instead of a version.
                if (Convert.ToString(strRet[0]).Contains(" Error! \r\n"))
                {
                    await DisplayAlert(AppResources.Warning, AppResources.CheckVer1, AppResources.Confirm);
                    RenveTra.CurrRenveTra.ShowLoginPage();
                }
                else
                {
                    if (Convert.ToBoolean(strRet[2]) && Convert.ToBoolean(strRet[3]))
                    {
                        // If both element 0 and element 1 are empty, no branch runs and the method
                        // returns without writing or showing anything.
                        if (Convert.ToString(strRet[0]) != "")
                        {
                            // For example, "TB20170201" becomes 20170201; text that is not a
                            // number throws here, and the catch in BtnSave_Clicked handles it.
                            int serverVer = Convert.ToInt32(Convert.ToString(strRet[0]).Replace("TB", ""));
                            
                            // A matching version completes the change; the user is then logged out
                            // and must sign in with the new password.
                            if (iServerVer == serverVer)
                            {
                                // isLogin is always true inside this branch, so IsPass simply
                                // follows PassKeep.
                                if (isLogin && oLogin.PassKeep)
                                {
                                    oLogin.IsPass = true;
                                    LoginItem.IsPass = true;
                                }
                                else
                                {
                                    oLogin.IsPass = false;
                                    LoginItem.IsPass = false;
                                }
                                //將Login info 寫入App.local
                                await DependencyService.Get<FuncInterface>().WriteParaLogin(oLogin);
                                Parameter.Version = Convert.ToString(strRet[1]);

                                await DisplayAlert(AppResources.PwdModify, AppResources.PwdModifySuccess, AppResources.Confirm);
                                RenveTra.CurrRenveTra.Logout(3);
                            }
                            else
                            {
                                // A newer server shows CheckVer. A newer local version shows
                                // CheckVer1 only when either number is below 20170116. For
                                // example, a local 20170201 against a server 20170120 shows no
                                // alert, yet still goes to the login page.
                                if (iServerVer < serverVer)
                                {
                                    await DisplayAlert(AppResources.Warning, AppResources.CheckVer, AppResources.Confirm);
                                }
                                else if (iServerVer > serverVer && (iServerVer < 20170116 || serverVer < 20170116))
                                {
                                    await DisplayAlert(AppResources.Warning, AppResources.CheckVer1, AppResources.Confirm);
                                }
                                // Without PassKeep, IsPass keeps its current value before it is
                                // written.
                                if (oLogin.PassKeep)
                                {
                                    oLogin.IsPass = false;
                                    LoginItem.IsPass = false;
                                }
                                //將Login info 寫入App.local
                                await DependencyService.Get<FuncInterface>().WriteParaLogin(oLogin);
                                RenveTra.CurrRenveTra.ShowLoginPage();
                            }
                        }
                        else if (Convert.ToString(strRet[1]) != "")
                        {
                            // With no server version text but a version string in element 1, the
                            // change completes exactly as on a match.
                            if (isLogin && oLogin.PassKeep)
                            {
                                oLogin.IsPass = true;
                                LoginItem.IsPass = true;
                            }
                            else
                            {
                                oLogin.IsPass = false;
                                LoginItem.IsPass = false;
                            }
                            //將Login info 寫入App.local
                            await DependencyService.Get<FuncInterface>().WriteParaLogin(oLogin);

                            Parameter.Version = Convert.ToString(strRet[1]);
                            await DisplayAlert(AppResources.PwdModify, AppResources.PwdModifySuccess, AppResources.Confirm);
                            RenveTra.CurrRenveTra.Logout(3);
                        }
                    }
                    else
                    {
                        // When either flag is false, the server's message is shown and IsPass is
                        // cleared regardless of PassKeep.
                        await DisplayAlert(AppResources.Warning, Convert.ToString(strRet[4]), AppResources.Confirm);
                        oLogin.IsPass = false;
                        LoginItem.IsPass = false;
                        //將Login info 寫入App.local
                        await DependencyService.Get<FuncInterface>().WriteParaLogin(oLogin);
                        RenveTra.CurrRenveTra.ShowLoginPage();
                    }
                }
                #endregion
            }
            else
            {
                RenveTra.CurrRenveTra.ShowLoginPage();
            }
        }

        /// <summary>
        /// Resets all three fields, so no password text stays on screen after a failed or finished
        /// attempt.
        /// </summary>
        private void EntryEmpty()
        {
            txtPwdNew.Text = "";
            txtPwdNewCheck.Text = "";
            txtPwdOld.Text = "";
        }
    }
}
