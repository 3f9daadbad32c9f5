/*
 * Runs the application and chooses its root page. The constructor stores itself in the static
 * CurrRenveTra and loads the saved login through the platform FuncInterface service into the
 * static LoginItem. It then shows HomePage when the saved IsPass flag is set, and otherwise a
 * LoginPage wrapped in navigation. ShowLoginPage and Logout later replace MainPage according to a
 * numeric view code. OrderPageItemCell is a list cell that shows bound PersonName, Score and
 * Comment values, each beside a caption.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace RenveTra
{
    public class RenveTra : Xamarin.Forms.Application
    {
        /// <summary>
        /// Set by the constructor so pages can reach the running app, as BasePage does through its
        /// CurrRenveTra property.
        /// </summary>
        public static RenveTra CurrRenveTra;
        public static int ScreenHeight;
        public static int ScreenWidth;
        /// <summary>
        /// Decides the first page: true shows HomePage, false the login page; only GetEntryValue
        /// assigns it.
        /// </summary>
        private bool bIsPass=false;

        /// <summary>
        /// Wraps a LoginPage built with the given view code in a NavigationPage, so the login page
        /// has a navigation stack to push further pages onto.
        /// </summary>
        public static Page GetMainPage(int iLoginViews)
        {
            return new NavigationPage(new LoginPage(iLoginViews));
        }

        public RenveTra()
        {
            CurrRenveTra = this;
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
        public void ShowLoginPage()
        {
            MainPage = GetMainPage(2);
        }
        /// <summary>
        /// Maps the code to a new root page. 4 shows PwdModify inside navigation and 3 returns to
        /// HomePage. Any other value, including the default 0, shows the login page with code 0.
        /// Replacing MainPage discards the previous page stack.
        /// </summary>
        public void Logout(int iLoginViews=0)
        {
            if (iLoginViews == 4)
            {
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
        /// Reads the saved login from "oLoginItemDB.xml" through the platform service. It copies
        /// all six fields, IsPass included, into the static LoginItem and mirrors IsPass into
        /// bIsPass.
        /// </summary>
        async Task GetEntryValue()
        {
            wbsLoginItem savedLogin = await DependencyService.Get<FuncInterface>().GetParaLogin("oLoginItemDB.xml");

            LoginItem.Url = savedLogin.Url;
            LoginItem.DBName = savedLogin.DBName;
            LoginItem.Account = savedLogin.Account;
            LoginItem.Password = savedLogin.Password;
            LoginItem.PassKeep = savedLogin.PassKeep;
            LoginItem.IsPass = savedLogin.IsPass;

            if (savedLogin.IsPass)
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
    /// Lays out one list row as three grids for person name, score and comment. Each grid has a
    /// fixed caption from AppResources in an auto-width column and a bound value in the star
    /// column, which takes the remaining width.
    /// </summary>
    public class OrderPageItemCell : ViewCell
    {
        public OrderPageItemCell()
        {
            var stackView = new StackLayout() { Orientation = StackOrientation.Vertical };
                        
            var personNameTextLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                Text = AppResources.BuyPerson,
            };

            var personNameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Binds to the row item's PersonName property; a long name is cut with an ellipsis at
            // the end rather than wrapped.
            personNameLabel.SetBinding(Label.TextProperty, "PersonName");


            Grid personNameGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }, // width auto
					new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } // width *
				}
            };
            personNameGrid.Children.Add(personNameTextLabel, 0, 0);
            personNameGrid.Children.Add(personNameLabel, 1, 0);

            var scoreTextLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                Text = AppResources.Score,
            };
            var scoreLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            scoreLabel.SetBinding(Label.TextProperty, "Score");

            Grid scoreGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }, // width auto
					new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } // width *
				}
            };
            scoreGrid.Children.Add(scoreTextLabel, 0, 0);
            scoreGrid.Children.Add(scoreLabel, 1, 0);


            var commentTextLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                Text = AppResources.Comment,
            };
            // Unlike the name and score values, the comment wraps at word boundaries, so a long
            // comment spreads over several lines.
            var commentLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap
            };
            commentLabel.SetBinding(Label.TextProperty, "Comment");

            Grid commentGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }, // width auto
					new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } // width *
				}
            };
            commentGrid.Children.Add(commentTextLabel, 0, 0);
            commentGrid.Children.Add(commentLabel, 1, 0);

            stackView.HorizontalOptions = LayoutOptions.Start;
            stackView.Children.Add(personNameGrid);
            stackView.Children.Add(scoreGrid);
            stackView.Children.Add(commentGrid);

            // The grey frame has 1.5 units of top and bottom padding around the white stack. This
            // leaves thin grey bands above and below each row, which separate neighbouring rows.
            var frame = new Frame();
            frame.Padding = new Thickness(0, 1.5, 0, 1.5);
            frame.BackgroundColor = Color.FromHex("#cccccc");
            frame.VerticalOptions = LayoutOptions.FillAndExpand;
            frame.Content = stackView;
            View = frame;
            stackView.BackgroundColor = Color.White;

        }
    }
}
