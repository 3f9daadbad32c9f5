/*
 * Builds one list row for a product line of a group buy: a picture on the left and a right-hand
 * column with the name and a badge, four caption-and-value rows, and a total at the bottom.
 * Captions are fixed texts from AppResources. Values come from bindings on the row's item
 * (PicFullName, ProdName, StarImage, Summary, Price, Quantity, TotalPrice, BuyPng). The
 * constructor builds the whole view tree once. OnBindingContextChanged then hands each new item to
 * that tree, so changing the item only refreshes the bound values.
 */
using Xamarin.Forms;

namespace RenveTra
{
	public class BuyDetailItemCell : ViewCell
	{
		/// <summary>
		/// 拼团商品明细项
		/// </summary>
		public BuyDetailItemCell()
		{
			Image picImage = new Image() //图片
			{

			};
			// The bound PicFullName value passes through NoCacheConverter, so the converter's
			// result, not the raw value, becomes the image source.
			picImage.SetBinding(Image.SourceProperty, new Binding("PicFullName", converter: new NoCacheConverter())); //源
			// These fixed 100 by 100 requests set the width of the left side of the horizontal
			// rootLayout, and the right column takes what remains.
			picImage.WidthRequest = 100;
			picImage.HeightRequest = 100;

			Label bodyLabel = new Label() //商品描述
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.Start,
			};
			bodyLabel.TextColor = Color.Gray;
			bodyLabel.SetBinding(Label.TextProperty, "ProdName");
			// Tail truncation keeps a long product name on one line ending in an ellipsis, so it
			// stays inside its 16-star column instead of pushing the badge aside.
			bodyLabel.LineBreakMode = LineBreakMode.TailTruncation;

			Label starTextLabel = new Label() //积分文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				TextColor = Color.Black,
				Text = AppResources.Score
			};

			Label starImageLabel = new Label()  //积分
			{
			};
			starImageLabel.TextColor = Color.Orange;
			// StarImage is bound to Text, so the score appears as whatever text the item supplies,
			// not as a picture.
			starImageLabel.SetBinding(Label.TextProperty, "StarImage");

			// This grid holds only the score value, in its Auto column. It is nested in grid_score
			// so the value comes straight after the localized score caption.
			Grid grid_star = new Grid() //积分
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto},
					  new ColumnDefinition { Width =new GridLength(1, GridUnitType.Star) },
				},

			};
			grid_star.Children.Add(starImageLabel, 0, 0);

			// The caption sits in an Auto column sized to its text, and the value takes the
			// remaining star width. The summary, price and quantity grids below repeat this
			// pattern.
			Grid grid_score = new Grid() //积分
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto},
					new ColumnDefinition { Width =new GridLength(1, GridUnitType.Star) },
				},

			};
			grid_score.Children.Add(starTextLabel, 0, 0);
			grid_score.Children.Add(grid_star, 1, 0);

			Label summaryTextLabel = new Label() //拼购简介文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				TextColor = Color.Black,
				Text =AppResources.Summary
			};

			Label summaryLabel = new Label()  //拼购简介
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				TextColor = Color.Black,
			};
			summaryLabel.SetBinding(Label.TextProperty, "Summary");
			// A long summary is cut at the end so it stays on one line next to its caption.
			summaryLabel.LineBreakMode = LineBreakMode.TailTruncation;

			Grid gridSummary = new Grid() //简介
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto},
					  new ColumnDefinition { Width =new GridLength(1, GridUnitType.Star) },
				},

			};
			gridSummary.Children.Add(summaryTextLabel, 0, 0);
			gridSummary.Children.Add(summaryLabel, 1, 0);

			Label priceTextLabel = new Label() //单价文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.Black,
				Text = AppResources.Price
			};

			Label priceLabel = new Label()  //单价
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.FromHex("ffa000")
			};
			// There is no StringFormat or converter here, so the item's Price property decides how
			// the number is written.
			priceLabel.SetBinding(Label.TextProperty, "Price");

			Grid grid_price = new Grid()
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto},
					  new ColumnDefinition { Width =new GridLength(1, GridUnitType.Star) },
				},

			};
			grid_price.Children.Add(priceTextLabel, 0, 0);
			grid_price.Children.Add(priceLabel, 1, 0);

			Label qtyTextLabel = new Label() //数量文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.Black,
				Text =AppResources.Quantity
			};

			Label qtyLabel = new Label()  //数量
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.Black
			};
			qtyLabel.SetBinding(Label.TextProperty, "Quantity");

			Grid grid_qty = new Grid() //数量
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto},
					  new ColumnDefinition { Width =new GridLength(1, GridUnitType.Star) },
				},

			};
			grid_qty.Children.Add(qtyTextLabel, 0, 0);
			grid_qty.Children.Add(qtyLabel, 1, 0);

			// The vertical order of the detail rows follows the order of these children, with 3
			// units between rows.
			StackLayout stackLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Start,
				 Spacing=3,
				Children = {grid_score, gridSummary,grid_price,grid_qty}
			};

			// The EndAndExpand options on both labels and on their stack push the total to the
			// right and bottom edges of the right column.
			Label totalTextLabel = new Label() //总价
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				TextColor = Color.Black,
				Text = AppResources.TotalPrice
			};

			Label totalLabel = new Label()  //总价
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				TextColor = Color.FromHex("ffa000")
			};
			totalLabel.SetBinding(Label.TextProperty, "TotalPrice");

			StackLayout stackTotalLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Children = { totalTextLabel, totalLabel }
			};

			Image buyImage = new Image() //购买图片
			{
				WidthRequest = 25,
				HeightRequest = 25
			};
			// The item chooses the badge image through BuyPng, so the cell itself fixes no
			// picture.
			buyImage.SetBinding(Image.SourceProperty, "BuyPng");

			// With star widths of 16:2, the description gets 8/9 of the row width and the bought
			// badge gets 1/9. For example, 270 units of width split into 240 and 30, which leaves
			// room for the 25-unit image.
			Grid grid_prodName = new Grid() //商品描述及购买图片
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width =new GridLength(16, GridUnitType.Star) },
					new ColumnDefinition { Width =new GridLength(2, GridUnitType.Star) },
				},

			};
			grid_prodName.Children.Add(bodyLabel, 0, 0); //商品描述
			grid_prodName.Children.Add(buyImage, 1, 0); //购买图片

			// Stacks the name row, the detail rows and the total from top to bottom.
			StackLayout rightStackLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				
				Children = {grid_prodName, stackLayout,stackTotalLayout}
			};

			// Places the picture and the right column side by side, with 10 units of padding on
			// the left and right and none above or below.
			StackLayout rootLayout = new StackLayout()
			{
				Padding = new Thickness(10, 0, 10, 0),
				 Orientation=StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Children = {
					picImage,rightStackLayout
				}
			};
			// View is assigned only after the whole tree is built, so the cell gets its complete
			// layout at once.
			View = rootLayout; //整个cell布局的内容

		}

		protected override void OnBindingContextChanged()
		{
			// Copies the row's item to the root view before calling the base method, so the view
			// already holds the new item when the base method raises the event and the nested
			// labels resolve against it.
			View.BindingContext = BindingContext;
			base.OnBindingContextChanged();
		}
	}
}
