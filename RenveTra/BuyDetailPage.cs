/*
 * Shows one group-buy order as a page: a header with the order's picture, times, category, person
 * count and vendor details, then a list of its products, and it sends the user's chosen quantities
 * back to the server. The constructor loads the products through GetXmlData, keeps the main
 * section of the reply, and deserializes the detail section into oEipGroupBuyDetail. It then
 * builds a parallel xProduct list that the ListView displays. Tapping a row opens OrderPage, whose
 * ProductOrdered event returns the edited item to OnProductDetailOrdered. That handler copies the
 * quantity back and adds a floating submit button. DoBuyCheck serializes the details together with
 * the saved main section, posts them, and on success raises ProductCanOrdered and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.IO;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace RenveTra
{
    public class BuyDetailPage : BasePage
    {
        /// <summary>
        /// Raised by DoBuyCheck with the page's CanOrderListItem only after the server returns an
        /// empty reply, just before the page is popped.
        /// </summary>
        public EventHandler<CanOrderListItem> ProductCanOrdered;

        /// <summary>
        /// Rows bound to the ListView; they are built in the same order as oEipGroupBuyDetail, so
        /// an index in one list refers to the same product in the other.
        /// </summary>
        private ObservableCollection<EipGroupBuyDetailItem> xProduct = new ObservableCollection<EipGroupBuyDetailItem>();
        /// <summary>
        /// Details deserialized from the server reply; OnProductDetailOrdered updates quantities
        /// here, and DoBuyCheck serializes this whole list back.
        /// </summary>
        private List<EipGroupBuyDetail> oEipGroupBuyDetail = new List<EipGroupBuyDetail>();

        /// <summary>
        /// Copied from the website label in the constructor and opened by the tap handler; the Uri
        /// constructor throws if it is not a valid absolute address.
        /// </summary>
        string sWebSite = string.Empty;

        /// <summary>
        /// Main section extracted from the first reply; it is kept only so that DoBuyCheck can put
        /// it in front of the serialized details.
        /// </summary>
        private string sGroupBuyDataMain = string.Empty;
        /// <summary>
        /// Holds the raw reply, then the extracted detail section, and finally the submit reply; an
        /// empty value after extraction switches the page to the out-of-stock label.
        /// </summary>
        private string sGroupBuyData = string.Empty;
        /// <summary>
        /// Argument array passed to GetXmlData; it is replaced with a new array for each call.
        /// </summary>
        private object[] wParams = null;

        private wbsLoginItem owbsLoginItem = new wbsLoginItem();

        /// <summary>
        /// The order passed in by the caller; it is used for the title and header and is passed
        /// unchanged to ProductCanOrdered.
        /// </summary>
        private CanOrderListItem oCanOrderListItem;

        //是否有購買
        private bool bBuyFlag = false;

        /// <summary>
        /// Holds the ListView as its only child until the floating submit button is added.
        /// </summary>
        private RelativeLayout RelContent;

        /// <summary>
        /// Builds the whole page in one pass, including the product request and a version request,
        /// so opening it waits for both calls.
        /// </summary>
        public BuyDetailPage(CanOrderListItem oCOLI)
        {
            bBuyFlag = false;

            //商品
            oCanOrderListItem = oCOLI;

            //取得登入資料
            this.owbsLoginItem = ChangeClass();

            // The request sends an empty first argument followed by the order's bill number.
            this.wParams = new object[] { "", this.oCanOrderListItem.BillNo };
            this.sGroupBuyData = DependencyService.Get<FuncInterface>().GetXmlData(this.owbsLoginItem, "GetDataTableAppEx", wParams, true, 0);

            // An error reply is shown in an alert that is not awaited, and parsing continues; if
            // no detail section is found, the page later shows the out-of-stock label.
            if (this.sGroupBuyData.Contains(" Error! "))
            {
                this.DisplayAlert(AppResources.Warning, this.sGroupBuyData, AppResources.Confirm);
            }

            // Both sections are cut from the same reply; the main section must be taken first
            // because sGroupBuyData is overwritten by the detail section on the next line.
            this.sGroupBuyDataMain = XmlForClass(this.sGroupBuyData, "EipGroupBuySetOut", false);
            this.sGroupBuyData = XmlForClass(this.sGroupBuyData, "EipGroupBuyDetail", true);

            if (this.sGroupBuyData != string.Empty)
            {
                TextReader tr = new StringReader(this.sGroupBuyData);
                XmlSerializer xs = new XmlSerializer(typeof(List<EipGroupBuyDetail>));
                // Throws from the constructor if the detail section does not match the
                // List<EipGroupBuyDetail> shape.
                this.oEipGroupBuyDetail = (List<EipGroupBuyDetail>)xs.Deserialize(tr);

                //TB後的數字才是實際的版號
                int iServer = Convert.ToInt32((Convert.ToString(((object[])DependencyService.Get<FuncInterface>().CheckAppVersion(this.owbsLoginItem, "CheckAppVersion", new object[] { 1001 }, false))[0]).Replace("TB", "")));
                // The reply from CheckAppVersion is read as the first array element with TB
                // removed, so for example TB followed by digits becomes those digits as an int;
                // any other text makes Convert.ToInt32 throw.
                for (int i = 0; i < this.oEipGroupBuyDetail.Count; i++)
                {

                    string sPicFullName = string.Empty;
                    // A null or empty picture name falls back to the bundled image; otherwise the
                    // URL is the login URL, the UpLoad folder, the same 1001 segment sent to
                    // CheckAppVersion, and the file name.
                    if (this.oEipGroupBuyDetail[i].PicFullName == null || this.oEipGroupBuyDetail[i].PicFullName == "")
                    {
                        sPicFullName = "NoProdImg.png";
                    }
                    else
                    {
                        sPicFullName = LoginItem.Url + "/UpLoad/"+ "1001" + "/" + this.oEipGroupBuyDetail[i].PicFullName;
                    }

                    // The row total is price times quantity as text, so price 120 and quantity 2
                    // give "240".
                    string sTotalAmount = Convert.ToString(Convert.ToDouble(this.oEipGroupBuyDetail[i].Price) * Convert.ToDouble(this.oEipGroupBuyDetail[i].Quantity));
                    // Below the version threshold, the score, row code and vendor id are not taken
                    // from the detail and are passed as 0 and empty strings; a zero score also
                    // means the star loop below leaves the row without stars.
                    if (iServer < 20210813)
                    {
                        this.xProduct.Add(new EipGroupBuyDetailItem(sPicFullName,
                                                                    this.oEipGroupBuyDetail[i].ProdName,
                                                                    this.oEipGroupBuyDetail[i].Price,
                                                                    sTotalAmount,
                                                                    this.oEipGroupBuyDetail[i].Summary,
                                                                    Convert.ToBoolean(this.oEipGroupBuyDetail[i].IsLimit),
                                                                    this.oEipGroupBuyDetail[i].LimitQty,
                                                                    this.oEipGroupBuyDetail[i].PsnLimit,
                                                                    this.oEipGroupBuyDetail[i].QtySum,
                                                                    this.oEipGroupBuyDetail[i].PsnSum,
                                                                    this.oEipGroupBuyDetail[i].Quantity,
                                                                    this.oEipGroupBuyDetail[i].OrderSummary,
                                                                    "BuyNo.png", 0, "", ""));
                    }
                    else
                    {
                        this.xProduct.Add(new EipGroupBuyDetailItem(sPicFullName,
                                                                    this.oEipGroupBuyDetail[i].ProdName,
                                                                    this.oEipGroupBuyDetail[i].Price,
                                                                    sTotalAmount,
                                                                    this.oEipGroupBuyDetail[i].Summary,
                                                                    Convert.ToBoolean(this.oEipGroupBuyDetail[i].IsLimit),
                                                                    this.oEipGroupBuyDetail[i].LimitQty,
                                                                    this.oEipGroupBuyDetail[i].PsnLimit,
                                                                    this.oEipGroupBuyDetail[i].QtySum,
                                                                    this.oEipGroupBuyDetail[i].PsnSum,
                                                                    this.oEipGroupBuyDetail[i].Quantity,
                                                                    this.oEipGroupBuyDetail[i].OrderSummary,
                                                                    "BuyNo.png", this.oEipGroupBuyDetail[i].Score, this.oEipGroupBuyDetail[i].RowCode, this.oEipGroupBuyDetail[i].VendorId));
                    }
                }
            }

            // The title and header are built even when there are no details, because the
            // out-of-stock label replaces Content only at the very end.
            this.Padding = new Thickness(0, 10);
            this.Title = oCanOrderListItem.GroupBuyName;

            Image imgBuy = new Image { WidthRequest = 250, HeightRequest = 200, Source = oCanOrderListItem.PicFullName };
            // When ConvertUri accepts the picture path, the image is loaded from the web with
            // caching turned off, so it is downloaded again each time.
            if (this.ConvertUri(oCanOrderListItem.PicFullName))
            {
                imgBuy.Source = new UriImageSource { CachingEnabled = false, Uri = new Uri(oCanOrderListItem.PicFullName) };
            }


            //團購名稱
            Label lbGroupBuyName = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            lbGroupBuyName.Text = oCanOrderListItem.GroupBuyName;

            Label lbOrderTime = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = AppResources.OrderTime//"下訂時間:"
            };

            // Only the last five characters of the start and finish texts are shown; a value
            // shorter than five characters makes Substring throw.
            Label lbStaT = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#ffa000"),
                Text = oCanOrderListItem.StaT.Substring(oCanOrderListItem.StaT.Length - 5)
            };
            Label lbSep = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#ffa000"),
                Text = "-"
            };
            Label lbFinT = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#ffa000"),
                Text = oCanOrderListItem.FinT.Substring(oCanOrderListItem.FinT.Length - 5)
            };

            StackLayout stlOrderTime = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lbOrderTime,
                    lbStaT,
                    lbSep,
                    lbFinT
                }
            };

            //商品類別
            Label lbPatternName = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = oCanOrderListItem.PatternName
            };

            StackLayout stlPatternName = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lbPatternName
                }

            };

            //下訂人
            Label lbPersonCaption = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = AppResources.PersonName//"下訂人:"
            };

            Label lbPerson = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = oCanOrderListItem.OrgPersonName
            };

            StackLayout stlPerson = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lbPersonCaption,
                    lbPerson
                }

            };

            // Order time, category and person are stacked in the left column of the grid below.
            StackLayout stlInfo = new StackLayout() //合併下訂人、時間、類別
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 3,
                Children =
                {
                    stlOrderTime,
                    stlPatternName,
                    stlPerson
                }
            };

            Label lbCaptionPsn = new Label()
            {
                FontSize = 10,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                Text = AppResources.TotalPsn// "團購人數"
                , WidthRequest = 110
            };

            Label lbTotalPsn = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.FromHex("ffa000"),
                Text = this.oCanOrderListItem.TotalPsn,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            Label lbPeopleCaption = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                Text = AppResources.People//" 人"
            };

            StackLayout stlPeople = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lbTotalPsn,
                    lbPeopleCaption
                }
            };

            StackLayout stlPersonInfo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 5,
                Children =
                {
                    lbCaptionPsn,
                    stlPeople
                }
            };

            StackLayout stlSeparator = new StackLayout()
            {
                BackgroundColor = Color.FromHex("ffa000"),
                WidthRequest = 2,
                HorizontalOptions = LayoutOptions.EndAndExpand
            }; //分隔線

            // Draws the orange 2-unit bar to the left of the person count, in the grid's
            // auto-width column.
            StackLayout stlPsn = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 15,
                WidthRequest = 80,
                Children =
                {
                    stlSeparator,
                    stlPersonInfo
                }
            };

            StackLayout stlGroupBuyTitle = new StackLayout
            {
                WidthRequest = 230,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    lbGroupBuyName,
                    stlInfo
                }
            };

            Label lbWebSite = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                Text = AppResources.WebSite //"廠商網站:"
            };

            Label lbValWebSite = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Blue,
                Text = oCanOrderListItem.WebSite,
                WidthRequest = 230
            };
            // The URL is captured here because the tap handler reads the field, not the label.
            sWebSite = lbValWebSite.Text;

            // A single tap on the URL opens it through OnTapGestureRecognizerTappedWebSite.
            var WebSitegestureRecognizer = new TapGestureRecognizer();
            WebSitegestureRecognizer.NumberOfTapsRequired = 1;
            WebSitegestureRecognizer.Tapped += OnTapGestureRecognizerTappedWebSite;
            lbValWebSite.GestureRecognizers.Add(WebSitegestureRecognizer);

            StackLayout stlWebSite = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lbWebSite,
                    lbValWebSite
                }
            };


            Label lbVendorRemark = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                Text = AppResources.VendorRemark//"廠商說明:"
            };

            Label lbValVendorRemark = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = oCanOrderListItem.VendorRemark,
                WidthRequest = 230
            };

            StackLayout stlVendorRemark = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lbVendorRemark,
                    lbValVendorRemark
                }
            };

            Label lbDir = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                Text = AppResources.Dir//"付款方式:"
            };

            Label lbValDir = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = this.oCanOrderListItem.Dir,
                WidthRequest = 230
            };

            StackLayout stlDir = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lbDir,
                    lbValDir
                }
            };

            StackLayout stlVendorGroup = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    stlWebSite,
                    stlVendorRemark,
                    stlDir
                }
            };

            // The star column gives the title block all the width the person-count block does not
            // take.
            Grid grid = new Grid()
            {
                ColumnDefinitions = 
                {
                    new ColumnDefinition{Width =  new GridLength(1, GridUnitType.Star)}, //中間欄位伸展佔剩餘的欄位寬度
                    new ColumnDefinition{Width = GridLength.Auto}   //欄寬設為Auto自動計算欄位寬度
                },
                Children =
                {
                    {stlGroupBuyTitle,0,0},
                    {stlPsn,1,0}
                }
            };

            // Top padding is 20 on iOS and 0 on the other platforms; this block becomes the
            // ListView header, so it scrolls with the rows.
            StackLayout stlHead = new StackLayout
            {
                Padding = new Thickness(10, Device.OnPlatform(20, 0, 0), 10, 5),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    imgBuy,
                    grid,
                    stlVendorGroup
                }
            };

            // Builds a star string from each nonzero score: one ★ per whole point up to five, and
            // a ☆ for a remaining fraction, followed by the score. For example, 3.5 gives
            // ★★★☆(3.5), 5 gives ★★★★★(5), and 7 still gives five stars with (7).
            foreach (EipGroupBuyDetailItem p in this.xProduct)
            {
                string sStar = string.Empty;
                decimal d = p.Score;

                // A zero score leaves StarImage untouched.
                if (p.Score != 0)
                {
                    for (int i = 1; i <= 5; i++)
                    {
                        if (d >= 1)
                        {
                            sStar = sStar + "★";
                        }
                        else if (d == 0)
                        {
                            break;
                        }
                        else
                        {
                            // Any remainder below one but above zero, including a negative score,
                            // adds a single ☆ and ends the loop; for example, -1 gives ☆(-1).
                            sStar = sStar + "☆";
                            break;
                        }

                        d = d - 1;
                    }

                    // A row gets the score in brackets only when at least one star symbol was
                    // added.
                    if (sStar != string.Empty)
                    {
                        sStar = sStar + string.Format("({0})", p.Score);
                    }

                    p.StarImage = sStar;
                }
            }

            DataTemplate cellTemplate = new DataTemplate(typeof(BuyDetailItemCell));

            ListView listView = new ListView();
            listView.ItemsSource = this.xProduct;
            listView.ItemTemplate = cellTemplate;

            // Selecting a row opens OrderPage for that product; OpenFlag blocks a second open
            // while the push is in progress.
            listView.ItemSelected += new EventHandler<SelectedItemChangedEventArgs>(async (sender, e) =>
            {
                if (listView.SelectedItem != null)
                {
                    EipGroupBuyDetailItem obj = (EipGroupBuyDetailItem)e.SelectedItem;
                    // Clearing the selection lets the same row be tapped again; it fires
                    // ItemSelected once more with null, which the null check above ignores.
                    listView.SelectedItem = null;

                    if (this.OpenFlag == false)
                    {
                        this.OpenFlag = true;

                        OrderPage orderPage = new OrderPage(this.owbsLoginItem, obj, oCanOrderListItem.GroupBuyName);

                        await Navigation.PushAsync(orderPage);

                        // The subscription is made after the push completes; edits from that page
                        // arrive in OnProductDetailOrdered.
                        orderPage.ProductOrdered += this.OnProductDetailOrdered;

                        // The flag is cleared once the page has been pushed, not when it closes,
                        // so OnDisappearing of this page still sees it as true during the push.
                        this.OpenFlag = false;
                    }
                }
            });
            listView.HasUnevenRows = true;
            listView.Header = stlHead;

            this.RelContent = new RelativeLayout();

            // The list fills the layout as its first child; the floating submit button is added
            // later as the second, and the count check in OnProductDetailOrdered depends on that.
            this.RelContent.Children.Add(listView,
                                         Constraint.Constant(0),
                                         Constraint.Constant(0),
                                         Constraint.RelativeToParent((parent) =>
                                         {
                                             return parent.Width;
                                         }),
                                         Constraint.RelativeToParent((parent) =>
                                         {
                                             return parent.Height;
                                         }));

            this.Content = RelContent;

            // With no detail section, the already-built layout is discarded and only the
            // out-of-stock message is shown.
            if (this.sGroupBuyData == string.Empty)
            {
                this.Content = new Label()
                {
                    Text = AppResources.Exceed, //"商品庫存不足!!(本日首購)",
                    TextColor = Color.Gray,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                };
            }


        }//public BuyDetailPage(CanOrderListItem oCOLI)

        /// <summary>
        /// Opens the vendor URL on platforms other than iOS and shows a failure alert on iOS.
        /// </summary>
        private void OnTapGestureRecognizerTappedWebSite(object sender, EventArgs args)
        {
            if (Device.OS != TargetPlatform.iOS)  //iOS開啟網頁會Crash
                Device.OpenUri(new System.Uri(sWebSite));
            else
                DisplayAlert(AppResources.Warning, AppResources.FuncFail, AppResources.Confirm);
        }

        /// <summary>
        /// Receives the item edited in OrderPage and copies its quantity and order summary to the
        /// matching detail. It shows the submit button once any product has a quantity, and it
        /// submits right away when StatusFlag.BuyCheck is set.
        /// </summary>
        private void OnProductDetailOrdered(object sender, EipGroupBuyDetailItem oEipGroupBuyDetailItem)
        {
            // The flag is recomputed from all details each time, so it is true if at least one
            // quantity is above zero.
            this.bBuyFlag = false;

            //取代list資料
            int index = this.xProduct.IndexOf(oEipGroupBuyDetailItem);
            // IndexOf finds the row only if OrderPage returns an item equal to one in xProduct;
            // otherwise nothing is updated.
            if (index != -1)
            {
                // Assigning by index raises a replace notification on the ObservableCollection, so
                // the list redraws that row.
                this.xProduct[index] = oEipGroupBuyDetailItem;
                // The same index is used for oEipGroupBuyDetail because both lists were filled in
                // the same order.
                oEipGroupBuyDetail[index].Quantity = oEipGroupBuyDetailItem.Quantity;
                oEipGroupBuyDetail[index].OrderSummary = oEipGroupBuyDetailItem.OrderSummary;

                for (int i = 0; i < this.oEipGroupBuyDetail.Count; i++)
                {
                    if (Convert.ToDouble(this.oEipGroupBuyDetail[i].Quantity) > 0)
                    {
                        this.bBuyFlag = true;
                        break;
                    }
                }

                // A count of one or less means only the list is present; once the button has been
                // added it stays, even if later quantities go back to zero.
                if ((bBuyFlag == true) && (this.RelContent.Children.Count <= 1))
                {
                    Image ImgBuyCheck = new Image() { Source = ImageSource.FromFile("BuyCheck.png"), Aspect = Aspect.AspectFit };
                    // A tap nudges the image 3 units down and right and back, over 100 ms each
                    // way, and then submits unless a submit or navigation is already in progress.
                    var BuyCheckTapGestureRecognizer = new TapGestureRecognizer(async (obj) =>
                    {
                        Rectangle rec = ImgBuyCheck.Bounds;
                        rec.X = rec.X + 3;
                        rec.Y = rec.Y + 3;
                        await ImgBuyCheck.LayoutTo(rec, 100);
                        rec.X = rec.X - 3;
                        rec.Y = rec.Y - 3;
                        await ImgBuyCheck.LayoutTo(rec, 100);

                        if (this.OpenFlag == false)
                        {
                            this.DoBuyCheck();
                        }
                    });
                    Label lbNoticeBuyCheck = new Label() { Text = AppResources.BuyCheck,  HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), TextColor = Color.FromHex("#7B7B7B") };// "開始購買" };

                    // The button is sized from the screen, 12% of its width plus 10 on iOS and 10%
                    // of its height, and it sits in the bottom-right corner using the same
                    // fractions.
                    StackLayout BuyCheck = new StackLayout()
                    {
                        WidthRequest = RenveTra.ScreenWidth * 0.12 + Device.OnPlatform(10, 0, 0),
                        HeightRequest = RenveTra.ScreenHeight * 0.1,
                        Children = { ImgBuyCheck, lbNoticeBuyCheck }
                    };

                    BuyCheck.GestureRecognizers.Add(BuyCheckTapGestureRecognizer);
                    this.RelContent.Children.Add(BuyCheck,
                                        Constraint.RelativeToParent((parent) =>
                                        {
                                            // The right margin is 20 on iOS and 10 elsewhere,
                                            // matching the extra 10 added to the width on iOS.
                                            return parent.Width - RenveTra.ScreenWidth * 0.12 - Device.OnPlatform(20, 10, 10);
                                        }),
                                        Constraint.RelativeToParent((parent) =>
                                        {
                                            return parent.Height - RenveTra.ScreenHeight * 0.1 - 10;
                                        }));
                }

                // With this flag set, each returned edit submits the order without waiting for the
                // button.
                if (StatusFlag.BuyCheck)
                {
                    this.DoBuyCheck();
                }

            }//if (index != -1)


        }//private void OnProductDetailOrdered(object sender, EipGroupBuyDetailItem oEipGroupBuyDetailItem)

        /// <summary>
        /// Warns that the order was not sent when the page disappears while any quantity is above
        /// zero. It is skipped while OpenFlag is set, which covers pushing OrderPage and a
        /// successful submit, since DoBuyCheck does not clear the flag before popping.
        /// </summary>
        protected override async void OnDisappearing()
        {
            if (this.OpenFlag == false)
            {
                for (int i = 0; i < this.oEipGroupBuyDetail.Count; i++)
                {
                    if (Convert.ToDouble(this.oEipGroupBuyDetail[i].Quantity) > 0)
                    {
                        this.bBuyFlag = true;
                        break;
                    }
                }

                if (this.bBuyFlag == true)
                {
                    this.DisplayAlert(AppResources.Warning, AppResources.NoOrder, AppResources.Confirm);
                }
            }

        }//protected override void OnDisappearing()

        /// <summary>
        /// Serializes every detail, sends them with the saved main section in one NewDataSet
        /// document, and treats an empty reply as success.
        /// </summary>
        public void DoBuyCheck()
        {
            // OpenFlag locks the submit button and product selection while the order is sent; a
            // refused submit clears it so the order can be changed and sent again.
            this.OpenFlag = true;
            // The loading overlay is hidden again as soon as GetXmlData returns.
            UserDialogs.Instance.ShowLoading("Loading", MaskType.Gradient);

            string XmlResult = string.Empty;
            XmlSerializer xs = new XmlSerializer(this.oEipGroupBuyDetail.GetType());
            StringWriter sw = new StringWriter();
            XmlSerializerNamespaces nameSpace = new XmlSerializerNamespaces();
            // An empty prefix and namespace stop XmlSerializer from writing the xsi and xsd
            // namespace attributes on the root element.
            nameSpace.Add("", "");
            xs.Serialize(sw, this.oEipGroupBuyDetail, nameSpace);
            XmlResult = sw.ToString();
            // XmlSerializer writes an XML declaration on its first line; keeping only the text
            // after the first newline removes it, so the result can be embedded inside NewDataSet.
            XmlResult = XmlResult.Substring(XmlResult.IndexOf("\n") + 1, XmlResult.Length - XmlResult.IndexOf("\n") - 1);
            // Processed with the same false flag that was used for the main section in the
            // constructor, before the two sections are joined.
            XmlResult = XmlForClass(XmlResult, "EipGroupBuyDetail", false);
            XmlResult = this.sGroupBuyDataMain + "\n" + XmlResult;
            XmlResult = "<NewDataSet>\n" + XmlResult + "\n</NewDataSet>";

            // The submit call passes 0 followed by the assembled document.
            this.wParams = new object[] { 0, XmlResult };
            this.sGroupBuyData = DependencyService.Get<FuncInterface>().GetXmlData(this.owbsLoginItem, "SQLOrderApp", wParams, false, 0);

            UserDialogs.Instance.HideLoading();
            // Any non-empty reply is treated as a refusal and shown to the user; the page stays
            // open.
            if (this.sGroupBuyData != string.Empty)
            {
                this.OpenFlag = false;
                this.DisplayAlert(AppResources.Warning, this.sGroupBuyData, AppResources.Confirm);
                return;
            }

            // The delegate is copied to a local before the null check and the call, so the check
            // and the call use the same value.
            EventHandler<CanOrderListItem> handler = this.ProductCanOrdered;
            if (handler != null)
            {
                handler(this, oCanOrderListItem);
            }
            // PopAsync is not awaited; OpenFlag is still true here, so OnDisappearing does not
            // show its unsent-order warning.
            Navigation.PopAsync();
        }
    }
}
