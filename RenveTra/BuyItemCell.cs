/*
 * Builds one list row for a group-buy activity on a five-column, three-row grid. A picture spans
 * all rows on the left. The middle column holds the name, the pattern and a line of joined and
 * total counts. The right side holds a hot marker, a store-pickup text and a countdown with its
 * units. Bindings to the row's item supply the texts, and IsHot and StoreBuyFlag switch markers on
 * and off. OnBindingContextChanged passes each new item to the grid.
 */
using Xamarin.Forms;

namespace RenveTra
{
	public class BuyItemCell: ViewCell
	{
		/// <summary>
		/// 拼团活动项
		/// </summary>
		public BuyItemCell()
		{
			Image picImage = new Image() //图片
			{

			};
			// The bound PicFullName value passes through NoCacheConverter before it becomes the
			// image source.
			picImage.SetBinding(Image.SourceProperty, new Binding("PicFullName", converter: new NoCacheConverter())); //源
			picImage.WidthRequest = 100;
			picImage.HeightRequest = 100;

			// The picture is fixed, and only its visibility follows the item.
			Image isHotImage = new Image() //热门图片
			{
				Source=ImageSource.FromFile("Hot.png"),
				 HorizontalOptions=LayoutOptions.Start,
				 WidthRequest=20,
				 HeightRequest=20
			};
			// When the item's IsHot is false, the marker is hidden.
			isHotImage.SetBinding(Image.IsVisibleProperty, "IsHot"); //源

			Label bodyLabel = new Label() //拼团名称
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode=LineBreakMode.TailTruncation,
				TextColor = Color.Black,
			};
			bodyLabel.SetBinding(Label.TextProperty, "GroupBuyName");

			Label subLabel = new Label() //商品描述
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.End,
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.TailTruncation,
				TextColor = Color.Gray,
			};
			subLabel.SetBinding(Label.TextProperty, "PatternName");

			// This caption, the joined count, the slash caption, the total and the Each caption
			// sit side by side in finishQtyLayout and read as one line.
			Label totalPsnTextLabel = new Label() //已拼文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.Gray,
				Text=AppResources.TotalCount
			};
			Label totalPsnLabel = new Label() //已拼数量
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("ffa000")
			};
			totalPsnLabel.SetBinding(Label.TextProperty, "TotalPsn");

			Label totalQtyTextLabel = new Label() //总数文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.Gray,
				Text=AppResources.PeopleSlash
			};
			Label totalQtyLabel = new Label() //总数
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("ffa000")
			};
			totalQtyLabel.SetBinding(Label.TextProperty, "TotalQty");

			Label eachTextLabel = new Label() //数量文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.Gray,
				Text=AppResources.Each
			};
			StackLayout finishQtyLayout = new StackLayout //已拼人了/总数
			{
				Orientation = StackOrientation.Horizontal,
				Children = { totalPsnTextLabel, totalPsnLabel, totalQtyTextLabel, totalQtyLabel, eachTextLabel }
			};

			Image storeBuyImage = new Image() //自提单领赠品图片
			{
				Source = ImageSource.FromFile("StoreBuyFlag.png"),
				HorizontalOptions = LayoutOptions.Start,
				WidthRequest = 40,
				HeightRequest = 40
			};
			storeBuyImage.SetBinding(Image.IsVisibleProperty, "StoreBuyFlag"); //源

			Label alreadyLabel = new Label() //自提单领赠品文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("ffa000"),
				Text=AppResources.AlreadyBuy
			};
			// The text is fixed, and StoreBuyFlag only decides whether it shows.
			alreadyLabel.SetBinding(Label.IsVisibleProperty, "StoreBuyFlag"); //源

			Label timeTextLabel = new Label() //倒计时文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalTextAlignment = TextAlignment.End,
				HorizontalTextAlignment = TextAlignment.End,
				TextColor = Color.FromHex("ffa000"),
				LineBreakMode=LineBreakMode.TailTruncation
			};
			// The countdown number is end-aligned across columns 2 and 3, and its units are
			// start-aligned in column 4, so the two texts meet at the column boundary.
			timeTextLabel.SetBinding(Label.TextProperty, "CountDown");

			Label timeUnitsLabel = new Label() //倒计时单位
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalTextAlignment = TextAlignment.End,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.Gray
			};
			timeUnitsLabel.SetBinding(Label.TextProperty, "CountDownUnits");

			Grid cellLayout = new Grid(){
				Padding=new Thickness(5,5,5,5),
			};
			// Star widths of 3:6:1:1:1 split the width inside the padding into twelfths. For
			// example, 360 units become 90 for the picture, 180 for the texts and 30 for each of
			// the last three columns.
			cellLayout.ColumnDefinitions.Add (new ColumnDefinition { Width=new GridLength(3, GridUnitType.Star) });
			cellLayout.ColumnDefinitions.Add (new ColumnDefinition { Width=new GridLength(6, GridUnitType.Star) });
			cellLayout.ColumnDefinitions.Add (new ColumnDefinition { Width=new GridLength(1, GridUnitType.Star) });
			cellLayout.ColumnDefinitions.Add (new ColumnDefinition { Width=new GridLength(1, GridUnitType.Star) });
			cellLayout.ColumnDefinitions.Add (new ColumnDefinition { Width=new GridLength(1, GridUnitType.Star) });
			// Star heights of 20:25:25 split the row height in that ratio. For example, 70 units
			// give rows of 20, 25 and 25.
			cellLayout.RowDefinitions.Add (new RowDefinition { Height=new GridLength(20, GridUnitType.Star) });
			cellLayout.RowDefinitions.Add (new RowDefinition { Height=new GridLength(25, GridUnitType.Star) });
			cellLayout.RowDefinitions.Add (new RowDefinition { Height=new GridLength(25, GridUnitType.Star) });

			// Arguments are left, right, top, bottom, with right and bottom exclusive: the picture
			// covers column 0 and rows 0 to 2.
			cellLayout.Children.Add(picImage, 0, 1, 0, 3);
			cellLayout.Children.Add(bodyLabel, 1, 2, 0, 1);
			cellLayout.Children.Add(subLabel, 1, 2, 1, 2);
			cellLayout.Children.Add(finishQtyLayout, 1, 2, 2, 3);
			// The store-pickup text (row 1) and the hot marker (row 0) share columns 3 and 4.
			cellLayout.Children.Add(alreadyLabel, 3, 5, 1, 2);
			cellLayout.Children.Add(isHotImage, 3, 5, 0, 1);
			// The countdown number covers columns 2 and 3 of the bottom row, and its units take
			// column 4.
			cellLayout.Children.Add(timeTextLabel, 2, 4, 2, 3);
			cellLayout.Children.Add(timeUnitsLabel, 4, 5, 2, 3);

			View = cellLayout;
		}


		protected override void OnBindingContextChanged()
		{
			// Hands the row's item to the grid before the base method raises the event, so every
			// binding inside resolves against the new item.
			View.BindingContext = BindingContext;
			base.OnBindingContextChanged();
		}
	}
}
