/*
 * Builds a modal settings page where the user edits the connection and login values held in
 * LoginItem: URL, database name, account, password and whether the password is kept. The
 * constructor fills each entry from LoginItem, lays the labels and entries out in a two-column
 * grid inside a framed panel, and wires Save and Cancel buttons. Save copies the entries back into
 * LoginItem, raises LoginSetting, writes the object returned by ChangeClass through the
 * FuncInterface service from DependencyService, then closes the modal. Cancel closes the modal
 * without copying anything back.
 */
using System;
using Xamarin.Forms;

namespace RenveTra
{
    public class SettingPage : BasePage
    {
        public SettingPage()
        {
            var welcomeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = AppResources.LoginData,
                TextColor = Color.Gray,
                FontSize = 20
            };
            var urlLabel = new Label
            {
                Text = AppResources.Url,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            urlLabel.TextColor = Color.FromHex("#7B7B7B");

            var UrlEntry = new Entry { Placeholder = AppResources.EnterUrl };
            // Each entry starts with the current LoginItem value, so saving without edits writes
            // the same values back.
            UrlEntry.Text = LoginItem.Url;

            var dbLabel = new Label
            {
                Text = AppResources.DbName,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            dbLabel.TextColor = Color.FromHex("#7B7B7B");


            var dbEntry = new Entry { Placeholder = AppResources.EnterDbName };
            dbEntry.Text = LoginItem.DBName;

            var idLabel = new Label
            {
                Text = AppResources.Account,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            idLabel.TextColor = Color.FromHex("#7B7B7B");

            var idEntry = new Entry { Placeholder = AppResources.EnterAccount };
            idEntry.Text = LoginItem.Account;
            var passLabel = new Label
            {
                Text = AppResources.Password,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            passLabel.TextColor = Color.FromHex("#7B7B7B");

            var passEntry = new Entry
            {
                Placeholder = AppResources.EnterPassword,
                IsPassword = true
            };
            passEntry.Text = LoginItem.Password;

            var passSwitchLabel = new Label
            {
                Text = AppResources.AutoPW,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            passSwitchLabel.TextColor = Color.FromHex("#7B7B7B");
            var PWAutoSwitch = new Switch();
            PWAutoSwitch.IsToggled = LoginItem.PassKeep;

            if (!PWAutoSwitch.IsToggled)
                passEntry.Text = "";
  
            // Column 0 sizes to the widest label and column 1 takes the remaining width; rows 0 to
            // 3 are created implicitly by the Add(view, column, row) calls below.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                }

            };
            
            grid.Children.Add(urlLabel, 0, 0);
            grid.Children.Add(dbLabel, 0, 1);
            grid.Children.Add(idLabel, 0, 2);
            grid.Children.Add(passLabel, 0, 3);
            grid.Children.Add(UrlEntry, 1, 0);
            grid.Children.Add(dbEntry, 1, 1);
            grid.Children.Add(idEntry, 1, 2);
            grid.Children.Add(passEntry, 1, 3);

            var passSwitchGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Auto },
                }
            };

            // Row index 1 is used, so row 0 of this grid has no children.
            passSwitchGrid.Children.Add(passSwitchLabel, 0, 1);
            passSwitchGrid.Children.Add(PWAutoSwitch, 1, 1);

            var loginStack = new StackLayout
            {
                Padding = 20,
                Orientation = StackOrientation.Vertical,
                Children = { grid, passSwitchGrid, }
            };

            var contentView = new Frame
            {
                Padding = new Thickness(10, 10, 10, 5),
                BackgroundColor = Color.White,
                Content = loginStack
            };

            var outView = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                BackgroundColor = Color.FromHex("#cccccc"),
                Children = { contentView }

            };


            var saveButton = new Button
            {
                Text = AppResources.Save,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#FFA000"),


            };
            // LoginItem is updated before LoginSetting is raised, so any handler that reads
            // LoginItem sees the new values; the event argument itself is a newly constructed
            // wbsLoginItem, not the entry values.
            saveButton.Clicked += async (sender, e) =>
            {

                LoginItem.Url = UrlEntry.Text;
                LoginItem.DBName = dbEntry.Text;
                LoginItem.Account = idEntry.Text;
                LoginItem.Password = passEntry.Text;
                LoginItem.PassKeep = PWAutoSwitch.IsToggled;
                // The null-conditional call skips raising when no handler is assigned.
                LoginSetting?.Invoke(this, new wbsLoginItem());

                wbsLoginItem theLoginParaItem = ChangeClass();
                // Only the copy that is persisted loses the password when keeping is off;
                // LoginItem.Password still holds the typed text for the rest of the session.
                if (!LoginItem.PassKeep)
                {
                    theLoginParaItem.Password = "";
                }
                // The write is awaited before popping, so the page closes only after it completes;
                // if it throws, PopModalAsync is never reached and the page stays open.
                await DependencyService.Get<FuncInterface>().WriteParaLogin(theLoginParaItem);


                await Navigation.PopModalAsync();
            };


            var cancelButton = new Button
            {
                Text = AppResources.Cancel,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#FFA000")

            };
            cancelButton.Clicked += (sender, e) =>
            {
                // Nothing is copied into LoginItem here, so edits made on the page are dropped;
                // the pop is not awaited.
                Navigation.PopModalAsync();
            };

            var SaveCancelStack = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 0),
                Orientation = StackOrientation.Vertical,
                Children = { saveButton, cancelButton }
            };

            var settingStack = new ScrollView
            {
                Padding = new Thickness(10, Device.OnPlatform(20, 0, 0), 10, 5),
                Content =
                    new StackLayout
                    {
                        Children = {
                            welcomeLabel,
                            outView,
                            SaveCancelStack
                        }

                    }
            };
            Content = settingStack;


        }//大括弧

        /// <summary>
        /// A public delegate field rather than an event, so outside code can replace or invoke it
        /// directly; Save raises it after LoginItem has been updated.
        /// </summary>
        public EventHandler<wbsLoginItem> LoginSetting;
    }//大括弧


}//大括弧
