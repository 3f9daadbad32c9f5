using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace RenveTra
{
    /// <summary>
    /// Application root. The constructor picks the first page, and later calls swap MainPage to
    /// move between the sign-in, home and password screens.
    /// </summary>
    public class RenveTra : Xamarin.Forms.Application
    {
        /// <summary>
        /// Set in the constructor so pages can reach the running app, for example to call Logout or
        /// ShowLoginPage.
        /// </summary>
        public static RenveTra CurrRenveTra;
        public static int ScreenHeight;
        public static int ScreenWidth;
        private bool bIsPass=false;

        /// <summary>
        /// Wraps the sign-in page in a NavigationPage so it can push further pages. The number is
        /// passed through to LoginPage unchanged.
        /// </summary>
        public static Page GetMainPage(int iLoginViews)
        {
            return new NavigationPage(new LoginPage(iLoginViews));
        }

        public RenveTra()
        {
            CurrRenveTra = this;
            // Copies the saved sign-in details into LoginItem and sets bIsPass, which decides
            // whether the home page or the sign-in page is shown.
            GetEntryValue();
            if (bIsPass)
            {
                MainPage = new HomePage();
            }
            else
            {
                MainPage = GetMainPage(2);
            }
        }
        /// <summary>
        /// Opens the sign-in page with the same view number the constructor uses when there is no
        /// saved sign-in.
        /// </summary>
        public void ShowLoginPage()
        {
            MainPage = GetMainPage(2);
        }
        /// <summary>
        /// 4 opens the password change page, 3 returns to the home page, and any other value,
        /// including the default 0, opens the sign-in page with view 0.
        /// </summary>
        public void Logout(int iLoginViews=0)
        {
            if (iLoginViews == 4)
            {
                // PwdModify is wrapped in a NavigationPage so it can navigate on from there.
                MainPage = new NavigationPage(new PwdModify());
            }
            else if (iLoginViews == 3)
            {
                MainPage = new HomePage();
            }
            else
            {
                MainPage = GetMainPage(0);
            }
        }
        protected override void OnStart()
        {
        }
        protected override void OnSleep()
        {
        }
        protected override void OnResume()
        {
        }
        /// <summary>
        /// Reads the saved details from "oLoginItemDB.xml" through the platform FuncInterface
        /// service and copies every field into the static LoginItem.
        /// </summary>
        async Task GetEntryValue()
        {
            wbsLoginItem objClass = await DependencyService.Get<FuncInterface>().GetParaLogin("oLoginItemDB.xml");

            LoginItem.Url = objClass.Url;
            LoginItem.DBName = objClass.DBName;
            LoginItem.Account = objClass.Account;
            LoginItem.Password = objClass.Password;
            LoginItem.PassKeep = objClass.PassKeep;
            LoginItem.IsPass = objClass.IsPass;

            // bIsPass mirrors IsPass exactly, so a saved record with IsPass false sends the user
            // to the sign-in page.
            if (objClass.IsPass)
            {     
                bIsPass = true;
            }
            else
            {
                bIsPass = false;
            }
        }
    }

    /// <summary>
    /// List row with three label/value lines for buyer, score and comment, bound to PersonName,
    /// Score and Comment on the row's item.
    /// </summary>
    public class OrderPageItemCell : ViewCell
    {
        public OrderPageItemCell()
        {
            var stackView = new StackLayout() { Orientation = StackOrientation.Vertical };
                        
            var l_dt_bcdate_posd_name = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                Text = AppResources.BuyPerson,
            };

            var l_dt_bcdate_posd = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            l_dt_bcdate_posd.SetBinding(Label.TextProperty, "PersonName");


            // The Auto column sizes to the caption and the Star column takes the rest, so values
            // line up after their captions.
            Grid l_dt_bcdate_posd_obj = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }, // width auto
					new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } // width *
				}
            };
            l_dt_bcdate_posd_obj.Children.Add(l_dt_bcdate_posd_name, 0, 0);
            l_dt_bcdate_posd_obj.Children.Add(l_dt_bcdate_posd, 1, 0);

            var l_fr_measureqty_name = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                Text = AppResources.Score,
            };
            var l_fr_measureqty = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            l_fr_measureqty.SetBinding(Label.TextProperty, "Score");

            Grid l_fr_measureqty_obj = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }, // width auto
					new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } // width *
				}
            };
            l_fr_measureqty_obj.Children.Add(l_fr_measureqty_name, 0, 0);
            l_fr_measureqty_obj.Children.Add(l_fr_measureqty, 1, 0);


            var l_dt_bcdate_posd_red_name = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                Text = AppResources.Comment,
            };
            var l_dt_bcdate_posd_red = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap
            };
            l_dt_bcdate_posd_red.SetBinding(Label.TextProperty, "Comment");

            Grid l_dt_bcdate_posd_red_obj = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }, // width auto
					new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } // width *
				}
            };
            l_dt_bcdate_posd_red_obj.Children.Add(l_dt_bcdate_posd_red_name, 0, 0);
            l_dt_bcdate_posd_red_obj.Children.Add(l_dt_bcdate_posd_red, 1, 0);

            stackView.HorizontalOptions = LayoutOptions.Start;
            stackView.Children.Add(l_dt_bcdate_posd_obj);
            stackView.Children.Add(l_fr_measureqty_obj);
            stackView.Children.Add(l_dt_bcdate_posd_red_obj);

            var frame = new Frame();
            // The grey frame shows only through this 1.5 top and bottom padding because the stack
            // inside is white, which draws thin divider lines between rows.
            frame.Padding = new Thickness(0, 1.5, 0, 1.5);
            frame.BackgroundColor = Color.FromHex("#cccccc");
            frame.VerticalOptions = LayoutOptions.FillAndExpand;
            frame.Content = stackView;
            View = frame;
            stackView.BackgroundColor = Color.White;

        }
    }
}
