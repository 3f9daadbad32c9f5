using Xamarin.Forms;

namespace RenveTra
{
	/// <summary>
	/// List row for one group-buy campaign. It shows the name, pattern, participant counts,
	/// store-pickup flag, hot marker and countdown, all laid out in a single 5-column grid.
	/// </summary>
	public class BuyItemCell: ViewCell
	{
		/// <summary>
		/// 拼团活动项
		/// </summary>
		public BuyItemCell()
		{
			Image headImage = new Image() //头像
			{

			};
			headImage.SetBinding(Image.SourceProperty, new Binding("PicFullName", converter: new NoCacheConverter())); //源
			headImage.WidthRequest = 100;
			headImage.HeightRequest = 100;

			Image isHotImage = new Image() //热门图片
			{
				Source=ImageSource.FromFile("Hot.png"),
				 HorizontalOptions=LayoutOptions.Start,
				 WidthRequest=20,
				 HeightRequest=20
			};
			// Only the visibility of the hot icon is bound; the icon image itself is fixed. IsHot
			// must therefore be a boolean.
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

			Label textLabel1 = new Label() //已拼文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.Gray,
				Text=AppResources.TotalCount
			};
			Label numLabel1 = new Label() //已拼数量
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("ffa000")
			};
			numLabel1.SetBinding(Label.TextProperty, "TotalPsn");

			Label textLabel2 = new Label() //总数文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.Gray,
				Text=AppResources.PeopleSlash
			};
			Label numLabel2 = new Label() //总数
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("ffa000")
			};
			numLabel2.SetBinding(Label.TextProperty, "TotalQty");

			Label textLabel3 = new Label() //数量文本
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
				Children = { textLabel1, numLabel1, textLabel2, numLabel2, textLabel3 }
			};

			Image isYShowImage = new Image() //自提单领赠品图片
			{
				Source = ImageSource.FromFile("StoreBuyFlag.png"),
				HorizontalOptions = LayoutOptions.Start,
				WidthRequest = 40,
				HeightRequest = 40
			};
			// The store-pickup image and alreadyLabel both bind visibility to StoreBuyFlag, so
			// they show and hide together.
			isYShowImage.SetBinding(Image.IsVisibleProperty, "StoreBuyFlag"); //源

			Label alreadyLabel = new Label() //自提单领赠品文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("ffa000"),
				Text=AppResources.AlreadyBuy
			};
			alreadyLabel.SetBinding(Label.IsVisibleProperty, "StoreBuyFlag"); //源

			Label timeTextLabel = new Label() //倒计时文本
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalTextAlignment = TextAlignment.End,
				HorizontalTextAlignment = TextAlignment.End,
				TextColor = Color.FromHex("ffa000"),
				LineBreakMode=LineBreakMode.TailTruncation
			};
			timeTextLabel.SetBinding(Label.TextProperty, "CountDown");

			Label timeYearLabel = new Label() //倒计时单位
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalTextAlignment = TextAlignment.End,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.Gray
			};
			timeYearLabel.SetBinding(Label.TextProperty, "CountDownUnits");

			// Columns are in star ratios 3:6:1:1:1. Out of a 120-unit width, the image gets 30,
			// the text 60 and each of the three narrow columns 10. Rows are in ratios 20:25:25.
			Grid countDownLayout = new Grid(){
				Padding=new Thickness(5,5,5,5),
			};
			countDownLayout.ColumnDefinitions.Add (new ColumnDefinition { Width=new GridLength(3, GridUnitType.Star) });
			countDownLayout.ColumnDefinitions.Add (new ColumnDefinition { Width=new GridLength(6, GridUnitType.Star) });
			countDownLayout.ColumnDefinitions.Add (new ColumnDefinition { Width=new GridLength(1, GridUnitType.Star) });
			countDownLayout.ColumnDefinitions.Add (new ColumnDefinition { Width=new GridLength(1, GridUnitType.Star) });
			countDownLayout.ColumnDefinitions.Add (new ColumnDefinition { Width=new GridLength(1, GridUnitType.Star) });
			countDownLayout.RowDefinitions.Add (new RowDefinition { Height=new GridLength(20, GridUnitType.Star) });
			countDownLayout.RowDefinitions.Add (new RowDefinition { Height=new GridLength(25, GridUnitType.Star) });
			countDownLayout.RowDefinitions.Add (new RowDefinition { Height=new GridLength(25, GridUnitType.Star) });

			// The image spans all three rows of column 0. The name, pattern and counts each take
			// one row of column 1.
			countDownLayout.Children.Add(headImage, 0, 1, 0, 3);
			countDownLayout.Children.Add(bodyLabel, 1, 2, 0, 1);
			countDownLayout.Children.Add(subLabel, 1, 2, 1, 2);
			countDownLayout.Children.Add(finishQtyLayout, 1, 2, 2, 3);
			// The hot icon and the pickup text share columns 3–4, in rows 0 and 1. The countdown
			// value spans columns 2–3 in the last row, and its units go in column 4. Changing the
			// column count moves these spans.
			countDownLayout.Children.Add(alreadyLabel, 3, 5, 1, 2);
			countDownLayout.Children.Add(isHotImage, 3, 5, 0, 1);
			countDownLayout.Children.Add(timeTextLabel, 2, 4, 2, 3);
			countDownLayout.Children.Add(timeYearLabel, 4, 5, 2, 3);

			View = countDownLayout;
		}


		/// <summary>
		/// The root view gets the new context before the base call, so its bindings refresh when
		/// the row is reused.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			View.BindingContext = BindingContext;
			base.OnBindingContextChanged();
		}
	}
}
