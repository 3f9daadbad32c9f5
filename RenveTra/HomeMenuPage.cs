/*
 * Builds a side menu whose logo and About page depend on the device culture, shows six entries in
 * a ListView, and routes each tap by its tag. Buy, list and history entries hand a new TabPage to
 * OnMenuSelect, the password and About entries hand a ContentPage to OnMenuSelectNoTab, and Logout
 * runs a fixed sequence over LoginItem before calling Logout on the app instance. The owner must
 * assign both callbacks before any item is tapped, since the handler invokes them directly.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenveTra
{
    public class HomeMenuPage : BasePage
    {
        public Action<TabbedPage> OnMenuSelect { get; set; }
        public Action<ContentPage> OnMenuSelectNoTab { get; set; }

        public HomeMenuPage()
        {
            Title = "Menu";
            Icon = "menu.png";
            Padding = new Thickness(10, 20);

            var logoImage = new Image();
            // Created once in the constructor, so every About selection passes this same page
            // instance rather than a new one.
            ContentPage AboutPage;


            string culture = DependencyService.Get<FuncInterface>().GetCurrentCultureInfo();


            // Only zh-CN gets the simplified assets; zh-TW and every other culture, such as en-US,
            // fall to the traditional logo and About page.
            switch (culture)
            {

                case "zh-TW":
                    {
                        logoImage.Source = "TitleMenu_CHT.png";
                        AboutPage = new AboutPage_CHT();
                    }
                    break;

                case "zh-CN":
                    {
                        logoImage.Source = "TitleMenu_CHS.png";
                        AboutPage = new AboutPage_CHS();
                    }
                    break;

                default:
                    {
                        logoImage.Source = "TitleMenu_CHT.png";
                        AboutPage = new AboutPage_CHT();
                    }
                    break;
            }


            // Each tag must match a case label in the selection handler, or a tap on it only
            // clears the selection. Logout sets no page factory because the handler never builds a
            // page for it.
            var menuItems = new MenuItem[]
            {
                new MenuItem
                {
                    MenuTitle = AppResources.BuyPage,
                    MenuIcon = "buy.png",
                    MenuPage = () => new TabPage("BuyPage"),
                    MenuTag = "BuyPage"
                },

                new MenuItem
                {
                    MenuTitle = AppResources.ListPage,
                    MenuIcon = "list.png",
                    MenuPage = () => new TabPage("ListPage"),
                    MenuTag = "ListPage"
                },

                new MenuItem
                {
                    MenuTitle = AppResources.HistPage,
                    MenuIcon = "hist.png",
                    MenuPage = () => new TabPage("HistPage"),
                    MenuTag = "HistPage"
                },

                new MenuItem
                 {
                    MenuTitle = AppResources.PwdModify,
                    MenuIcon = "PwdModify.png",
                    MenuPageNoTab = () => new PwdModify(),
                    MenuTag = "PwdModify"
                },

                new MenuItem
                {
                    MenuTitle = AppResources.AboutPage,
                    MenuIcon = "about.png",
                    MenuPageNoTab = () => AboutPage,
                    MenuTag = "AboutPage"
                },

                new MenuItem
                {
                    MenuTitle = AppResources.Logout,
                    MenuIcon = "logout.png",
                    MenuTag = "Logout"
                },
            };


            var menuItemCellTemplate = new DataTemplate(typeof(MenuItemCell));

            var listView = new ListView
            {
                ItemsSource = menuItems,
                ItemTemplate = menuItemCellTemplate
            };

            listView.ItemSelected += async (object sender, SelectedItemChangedEventArgs e) =>
            {
                // Setting SelectedItem to null at the end of this handler raises ItemSelected
                // again; this check makes that second event do nothing.
                if (listView.SelectedItem != null)
                {
                    MenuItem selectedItem = (MenuItem)e.SelectedItem;
                    switch (selectedItem.MenuTag)
                    {
                        case "BuyPage":
                        case "ListPage":
                        case "HistPage":
                            // A new TabPage, named by the tag, is built on every tap.
                            var newPage = selectedItem.MenuPage();
                            OnMenuSelect(newPage);
                            break;
                        case "PwdModify":
                        case "AboutPage":  
                            var noTabPage = selectedItem.MenuPageNoTab();
                            OnMenuSelectNoTab(noTabPage);
                            break;
                        case "Logout":
                            {
                                // The steps run in order: the device token update, then
                                // DelayAction, which may blank the password, then a second
                                // ChangeClass call so logoutLogin is taken after DelayAction has
                                // run.
                                wbsLoginItem tokenLogin = ChangeClass();

                                object[] paraObject = new object[] { "RenveTra", AzureKey.deviceToken, false };
                                DependencyService.Get<FuncInterface>().UpdateDeviceToken(tokenLogin, "EipAppInfo", "UpdateDeviceToken", paraObject, false);

                                await DelayAction();

                                wbsLoginItem logoutLogin = ChangeClass();
                                // When the password is kept, only IsPass is cleared, on both the
                                // written item and LoginItem, and the password stays stored.
                                if (logoutLogin.PassKeep == true)
                                {
                                    logoutLogin.IsPass = false;
                                    LoginItem.IsPass = false;
                                }
                                await DependencyService.Get<FuncInterface>().WriteParaLogin(logoutLogin);

                                // Logout on the app instance is reached only after both writes
                                // have been awaited.
                                RenveTra.CurrRenveTra.Logout(0);
                            }
                            break;
                    }
                    // Clearing the selection lets the same entry be tapped again and still fire
                    // ItemSelected.
                    listView.SelectedItem = null;
                }
            };


            // The logo sits above the list in one StackLayout that becomes the whole page content.
            var headerStackLayout = new StackLayout();
            headerStackLayout.Children.Add(logoImage);
            headerStackLayout.Children.Add(listView);

            Content = headerStackLayout;
        }


        /// <summary>
        /// Blanks LoginItem.Password and writes the login item only when PassKeep is false; with
        /// PassKeep true it returns without writing anything.
        /// </summary>
        public async Task DelayAction()
        {
            if (LoginItem.PassKeep == false)
            {
                LoginItem.Password = "";
                await DependencyService.Get<FuncInterface>().WriteParaLogin(ChangeClass());
            }
        }

    }
}
