/*
 * Builds one list row in code. A fixed-size picture sits on the left, and beside it the product
 * name sits over three small grids: vendor, quantity with total price, and two time values. Each
 * variable value is bound by property name against the cell's BindingContext: PicFullName,
 * ProdName, VendorName, Quantity, Money, OrderTime and FinT, the set PsnOrderHistoryItem exposes.
 * Caption labels take localized text from AppResources instead. Layouts nest from grids to
 * infoLayout to textLayout to rowLayout, and OnBindingContextChanged passes each new item to that
 * root.
 */
using Xamarin.Forms;

namespace RenveTra
{
    public class ShowItemCell : ViewCell
    {
        public ShowItemCell()
        {
            //图片不缓存的方式
            var image = new Image();
            // The picture path goes through NoCacheConverter on its way to Image.Source rather
            // than being bound as a plain string.
            image.SetBinding(Image.SourceProperty, new Binding("PicFullName", BindingMode.Default, new NoCacheConverter()));
            // A fixed 100 by 100 request keeps every row's picture the same size whatever the
            // source image is.
            image.WidthRequest = 100;
            image.HeightRequest = 100;

            // Tail truncation keeps a long product name on one line ending in an ellipsis instead
            // of wrapping.
            var labTitle = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            labTitle.SetBinding(Label.TextProperty, "ProdName");
            // Caption labels carry fixed localized text and no binding, so they stay the same for
            // every row.
            var labvendorM = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = AppResources.VendorName,
            };
            var labvendor = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            labvendor.SetBinding(Label.TextProperty, "VendorName");
            var labquantityM = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = AppResources.Quantity,
            };
            var labquantity = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            labquantity.SetBinding(Label.TextProperty, "Quantity");
            var labmoneyM = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = AppResources.TotalPrice,
            };
            // The money label and the FinT label share the same highlight colour, setting them
            // apart from the black captions.
            var labmoney = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("ffa000"),
            };
            labmoney.SetBinding(Label.TextProperty, "Money");
            var labordertime = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                VerticalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
            };
            labordertime.SetBinding(Label.TextProperty, "OrderTime");
            var labfinT = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                VerticalTextAlignment = TextAlignment.End,
                TextColor = Color.FromHex("ffa000"),
            };
            labfinT.SetBinding(Label.TextProperty, "FinT");

            // The Auto column sizes to the caption, and the star column gives the vendor name all
            // remaining width, so its tail truncation cuts long names at the cell edge.
            Grid gridV = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, } };
            gridV.Children.Add(labvendorM, 0, 0);
            gridV.Children.Add(labvendor, 1, 0);

            // Four Auto columns place the quantity caption, quantity, price caption and money side
            // by side at their natural widths. None of them truncates, so long values widen the
            // row.
            Grid gridQ = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, } };
            gridQ.Children.Add(labquantityM, 0, 0);
            gridQ.Children.Add(labquantity, 1, 0);
            gridQ.Children.Add(labmoneyM, 2, 0);
            gridQ.Children.Add(labmoney, 3, 0);

            // A single column with two rows puts the order time in row 0 and FinT below it in row
            // 1, 3 units apart.
            Grid gridT = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, }, RowSpacing = 3, };
            gridT.Children.Add(labordertime, 0, 0);
            gridT.Children.Add(labfinT, 0, 1);

            var infoLayout = new StackLayout
            {
                Children = { gridV, gridQ, gridT },
                Spacing = 3,
                Orientation = StackOrientation.Vertical,
            };

            // Padding of 10 above and below the text block sets the row height around the picture.
            var textLayout = new StackLayout
            {
                Padding = new Thickness(0, 10, 0, 10),
                Children = { labTitle, infoLayout },
                Orientation = StackOrientation.Vertical
            };

            // A horizontal stack puts the picture before the text, with 10 units of padding on the
            // left and right.
            var rowLayout = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Children = { image, textLayout },
                Orientation = StackOrientation.Horizontal
            };

            View = rowLayout;
        }

        /// <summary>
        /// Copies the cell's new context onto the root layout before the base handler runs, so the
        /// bindings set in the constructor resolve against the new item when the cell is reused for
        /// another row.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            View.BindingContext = BindingContext;
            base.OnBindingContextChanged();
        }
    }

}
