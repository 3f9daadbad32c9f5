/*
 * Builds the layout of one side-menu row; both bindings read from the cell's BindingContext, so
 * the same cell shows whichever menu entry the list gives it.
 */
using Xamarin.Forms;

namespace RenveTra
{
    /// <summary>
    /// Row of the side menu: the entry's icon and title, bound to MenuItem.MenuIcon and MenuTitle.
    /// </summary>
    public class MenuItemCell : ViewCell
    {
        public MenuItemCell()
        {
            // The fixed 30 x 30 size gives every icon the same width, whatever the picture's own
            // size, so the titles line up.
            var icon = new Image { WidthRequest = 30, HeightRequest = 30 };
            icon.SetBinding(Image.SourceProperty, "MenuIcon");

            var title = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray
            };
            title.SetBinding(Label.TextProperty, "MenuTitle");

            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5),
                Spacing = 10,
                Children = { icon, title }
            };
        }
    }
}
