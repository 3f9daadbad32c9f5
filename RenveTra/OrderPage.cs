/*
 * Builds the order screen for one group-buy item, keeps a running total as the quantity changes,
 * and on confirmation writes the order back into that item and raises ProductOrdered. The
 * constructor builds every view, asks the server for its version and, for older servers, leaves
 * out the comment button. It stores the reusable views in obLayout so that DisComment_Clicked can
 * rebuild the page with a comment list between them. Each click on the comment button fetches more
 * comments from the offset in count, appends them to xProduct and replaces Content. The plus and
 * minus images, the confirm tap and the TextChanged handler all share the Quantity entry and the
 * PriceCount label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace RenveTra
{
    /// <summary>
    /// Page for editing and confirming one item's order, built fully in code with no XAML.
    /// </summary>
    public class OrderPage : BasePage
    {
        /// <summary>
        /// Raised with the edited item after a confirmation passes the limit checks. It fires after
        /// the Yes/No dialog and before the page is popped.
        /// </summary>
        public event EventHandler<EipGroupBuyDetailItem> ProductOrdered;
        /// <summary>
        /// Offset passed to GetCommentXml. It starts at 0 and grows by 10 after each fetch that
        /// returns a non-empty result.
        /// </summary>
        private int count;
        /// <summary>
        /// Accumulates comment rows across clicks and is the list view's ItemsSource. Later clicks
        /// append to the rows already shown, because this class never clears it.
        /// </summary>
        private ObservableCollection<CommentHistory> xProduct = new ObservableCollection<CommentHistory>();
        /// <summary>
        /// Replaced by the result of each deserialization; only the latest batch is held here.
        /// </summary>
        private List<EipVendorComment> oEipVendComment = new List<EipVendorComment>();

        /// <summary>
        /// Quantity is read and rewritten by both tap handlers, the TextChanged handler and the
        /// confirm tap. OrderSummary is copied into the item on confirm.
        /// </summary>
        Entry Quantity,OrderSummary;
        wbsLoginItem wbsLoginItem;
        /// <summary>
        /// Filled at the end of the constructor with titleView, titleViewFrame, PriceViewFrame and
        /// bComment, in that order. DisComment_Clicked casts by index 0 to 3, so that order must
        /// not change.
        /// </summary>
        object[] obLayout = new object[0];
        /// <summary>
        /// Total shown at the bottom. It holds quantity times price, or "0" when the quantity is
        /// cleared.
        /// </summary>
        Label PriceCount;

        /// <summary>
        /// Item shown and edited by this page. The confirm tap writes Quantity, BuyPng,
        /// OrderSummary and TotalPrice into it.
        /// </summary>
        EipGroupBuyDetailItem oEipGroupBuyDetailItem;

        /// <summary>
        /// Builds the whole layout, calls the server version check synchronously on the calling
        /// thread, then wires the quantity handler and sets Content.
        /// </summary>
        public OrderPage(wbsLoginItem owbsLoginItem, EipGroupBuyDetailItem oEipGroupBuyDetailItemSub, string sGroupBuyName)
        {
            this.Title = sGroupBuyName;
            this.wbsLoginItem = owbsLoginItem;
            oEipGroupBuyDetailItem = oEipGroupBuyDetailItemSub;
            // PicFullName starts as a plain image source. When ConvertUri accepts it, it is
            // swapped for a UriImageSource with caching off, so the picture is downloaded again
            // each time instead of coming from the image cache.
            var image = new Image { Source = oEipGroupBuyDetailItem.PicFullName, WidthRequest = 250, HeightRequest = 200 };
            if (ConvertUri(oEipGroupBuyDetailItem.PicFullName))
            {
                image.Source = new UriImageSource
                {
                    CachingEnabled = false,
                    Uri = new Uri(oEipGroupBuyDetailItem.PicFullName)
                };
            }
            var title = new Label
            {
                Text = oEipGroupBuyDetailItem.ProdName,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 20,
                TextColor = Color.Gray,
            };
            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = {image,title}
            };

            // Each caption label below takes its text from AppResources, and the value label next
            // to it shows the matching field of the item as text.
            var DProduct = new Label
            {
                Text = AppResources.ProdSummary,//"商品摘要:",
                FontSize = 14,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Start
            };
            var vProduct = new Label
            {
                Text = oEipGroupBuyDetailItem.Summary,
                FontSize = 14,
                TextColor = Color.Gray,
            };
            var DPrice = new Label
            {
                Text = AppResources.Price,
                FontSize = 14,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Start
            };
            var Price = new Label
            {
                Text = oEipGroupBuyDetailItem.Price,
                FontSize = 14,
                TextColor = Color.FromHex("#ffa000"),
            };
            var DQtySum = new Label
            {
                Text = AppResources.QtySum,//"订购总数量:",
                FontSize = 14,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Start
            };
            var QtySum = new Label
            {
                Text = oEipGroupBuyDetailItem.QtySum,
                FontSize = 14,
                TextColor = Color.Black,
            };
            var DPsnSum = new Label
            {
                Text = AppResources.PsnSum,//"订购人数:",
                FontSize = 14,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Start
            };
            var PsnSum = new Label
            {
                Text = oEipGroupBuyDetailItem.PsnSum,
                FontSize = 14,
                TextColor = Color.Black,
            };
            var DLimitQty = new Label
            {
                Text = AppResources.LimitQty,//"限购数量:",
                FontSize = 14,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Start
            };
            var LimitQty = new Label
            {
                Text = oEipGroupBuyDetailItem.LimitQty,
                FontSize = 14,
                TextColor = Color.Black,
            };
            var DPsnLimit = new Label
            {
                Text = AppResources.PsnLimit,//"每人限购:",
                FontSize = 14,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Start
            };
            var PsnLimit = new Label
            {
                Text = oEipGroupBuyDetailItem.PsnLimit,
                FontSize = 14,
                TextColor = Color.Black,
            };
            var DQuantity = new Label
            {
                Text = AppResources.Quantity,//"订购数量:",
                FontSize = 14,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The numeric keyboard only changes the on-screen keys. Text that doesn't parse is
            // handled by the TextChanged handler attached near the end of the constructor.
            Quantity = new Entry
            {
                Text = oEipGroupBuyDetailItem.Quantity,
                Keyboard = Keyboard.Numeric,
                FontSize = 14,
                TextColor = Color.Black
            };

            var countCut = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 32, WidthRequest = 32,
                Source = ImageSource.FromFile("CountCut.png"),
            };
            // One tap on the minus image calls OnTapGestureRecognizerTappedCountCut; the plus
            // image below is wired the same way to the add handler.
            var tCutCount = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tCutCount.Tapped += OnTapGestureRecognizerTappedCountCut;
            countCut.GestureRecognizers.Add(tCutCount);

            var countAdd = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 32, WidthRequest = 32,
                Source = ImageSource.FromFile("CountAdd.png"),
            };
            var tAddCount = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tAddCount.Tapped += OnTapGestureRecognizerTappedCountAdd;
            countAdd.GestureRecognizers.Add(tAddCount);

            var DOrderSummary = new Label
            {
                Text = AppResources.OrderSummary,//"订购摘要:",
                FontSize = 14,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center
            };

            OrderSummary = new Entry
            {
                Text = oEipGroupBuyDetailItem.OrderSummary,
                Keyboard = Keyboard.Text,
                FontSize = 14,
                TextColor = Color.Black
            };

            // Each two-column grid sizes its caption column to its content and gives the value
            // column the rest of the width.
            var summaryGrid = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    }
                };
            summaryGrid.Children.Add(DProduct, 0, 0);
            summaryGrid.Children.Add(vProduct, 1, 0);

            var priceGrid = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    }
                };
            priceGrid.Children.Add(DPrice, 0, 0);
            priceGrid.Children.Add(Price, 1, 0);

            // With limits on, rows 1 and 2 show the limit caption and value in columns 0–1 and the
            // order totals in columns 2–3. Without limits, only the totals appear, in columns 0–1.
            if (oEipGroupBuyDetailItem.IsLimit == true)
            {
                priceGrid.Children.Add(DLimitQty, 0, 1);
                priceGrid.Children.Add(DPsnLimit, 0, 2);

                priceGrid.Children.Add(DQtySum, 2, 1);
                priceGrid.Children.Add(DPsnSum, 2, 2);

                priceGrid.Children.Add(LimitQty, 1, 1);
                priceGrid.Children.Add(PsnLimit, 1, 2);

                priceGrid.Children.Add(QtySum, 3, 1);
                priceGrid.Children.Add(PsnSum, 3, 2);
            }else
            {
                priceGrid.Children.Add(DQtySum, 0, 1);
                priceGrid.Children.Add(DPsnSum, 0, 2);

                priceGrid.Children.Add(QtySum, 1, 1);
                priceGrid.Children.Add(PsnSum, 1, 2);
            }

            var quantityGrid = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                    }
            };
            quantityGrid.Children.Add(DQuantity, 0, 0);
            quantityGrid.Children.Add(Quantity, 1, 0);
            quantityGrid.Children.Add(countCut, 2, 0);
            quantityGrid.Children.Add(countAdd, 3, 0);

            var orderSummaryGrid = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    }
            };
            orderSummaryGrid.Children.Add(DOrderSummary, 0, 0);
            orderSummaryGrid.Children.Add(OrderSummary, 1, 0);

            var detailLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { summaryGrid, priceGrid, quantityGrid, orderSummaryGrid }
            };

            var titleViewFrame = new Frame
            {
                Padding = new Thickness(10, 10, 10, 5),
                BackgroundColor = Color.White,
                Content = detailLayout
            };

            var DPriceCount = new Label
            {
                Text = AppResources.PriceCount,//"总金额",
                FontSize = 24,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            PriceCount = new Label
            {
                Text = Convert.ToString(Convert.ToDouble(oEipGroupBuyDetailItem.Quantity) * Convert.ToDouble(oEipGroupBuyDetailItem.Price)),
                FontSize = 24,
                TextColor = Color.FromHex("#ffa000"),
                VerticalTextAlignment = TextAlignment.Center
            };
            // Only reachable when the server version check keeps bComment in the layout. Clicking
            // it loads the next batch of comments.
            var btn_Comment = new Button
            {
                Text = AppResources.DisComment,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                BackgroundColor = Color.FromHex("#FFA000"),
                TextColor = Color.White
            };

            var bCommentBorder = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 0),
                VerticalOptions = LayoutOptions.Start,
                Children = {
                        btn_Comment
                    }
            };

            var bComment = new Frame
            {
                Padding = new Thickness(5, 5, 5, 5),
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Content = bCommentBorder
            };

            btn_Comment.Clicked += DisComment_Clicked;

            // EndAndExpand pushes the total and the confirm area to the bottom of their frame,
            // with an orange 2-unit bar between them.
            var PriceView = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    DPriceCount,
                    PriceCount
                    }
            };

            var PriceViewChange = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = {
                    PriceView }
            };

            var PriceViewSeparator = new StackLayout
            {
                BackgroundColor = Color.FromHex("ffa000"),
                WidthRequest = 2,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            var imageConfirm = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 32, WidthRequest = 32,
                Source = ImageSource.FromFile("Order.png"),
            };
            var tConfirm = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Confirm handler. OpenFlag stops a second tap from running it again while the awaited
            // dialog is open, and the flag is cleared at the end of the handler.
            tConfirm.Tapped += async (sender, e) =>
            {
                if (OpenFlag)
                {
                    return;
                }
                OpenFlag = true;

                // Because && binds tighter than ||, an item with IsLimit false passes without any
                // checks. Otherwise both caps must hold, and a cap of 0 means no cap. For example,
                // LimitQty 100, QtySum 90 and a quantity of 10 leaves 0 and passes, while 11
                // fails; PsnLimit caps this user's own quantity.
                if ((Convert.ToDouble(oEipGroupBuyDetailItem.LimitQty) - Convert.ToDouble(oEipGroupBuyDetailItem.QtySum) - Convert.ToDouble(Quantity.Text) >= 0 || Convert.ToDouble(oEipGroupBuyDetailItem.LimitQty)==0) && (Convert.ToDouble(oEipGroupBuyDetailItem.PsnLimit) - Convert.ToDouble(Quantity.Text) >= 0 || Convert.ToDouble(oEipGroupBuyDetailItem.PsnLimit) == 0) || !oEipGroupBuyDetailItem.IsLimit)
                { 
                    // Copying the event to a local before the null check keeps a handler that
                    // unsubscribes in between from causing a null call.
                    var ProdOrder = ProductOrdered;
                    // An empty entry is stored as "0", so the conversions below get a number.
                    if (Quantity.Text == "")
                    {
                        Quantity.Text = "0";
                    }
       
                    // Icon choice: any nonzero quantity marks the item "BuyYes.png", and zero
                    // marks it "BuyNo.png".
                    if (Convert.ToDouble(Quantity.Text) != 0)
                    {
                        oEipGroupBuyDetailItem.BuyPng = "BuyYes.png";
                    }
                    else
                    { 
                        oEipGroupBuyDetailItem.BuyPng = "BuyNo.png";
                    }
                    
                    // Parsing and formatting normalises the text, for example "03" becomes "3" and
                    // "2.50" becomes "2.5".
                    oEipGroupBuyDetailItem.Quantity = Convert.ToString(Convert.ToDouble(Quantity.Text));
                    
                    oEipGroupBuyDetailItem.OrderSummary = OrderSummary.Text;
                    // TotalPrice is computed from the normalised quantity, for example Price
                    // "12.5" and Quantity "2" give "25".
                    oEipGroupBuyDetailItem.TotalPrice = Convert.ToString(Convert.ToDouble(oEipGroupBuyDetailItem.Price) * Convert.ToDouble(oEipGroupBuyDetailItem.Quantity)); // Price和我购买的数目相乘
                    
                    // Stores the Yes/No answer (Yes is true) before the event is raised, so
                    // subscribers can read it. The event and the pop happen whatever the answer
                    // is.
                    StatusFlag.BuyCheck = await DisplayAlert(AppResources.Remind, AppResources.BuyNow, AppResources.Yes, AppResources.No);

                    if (ProdOrder != null)
                    {
                        ProdOrder(this, oEipGroupBuyDetailItem);
                    }
                    // PopAsync is not awaited, so OpenFlag is cleared while the page is still
                    // being removed.
                    Navigation.PopAsync();
                }
                else
                {
                    // Not awaited either, so OpenFlag is released as soon as the alert is shown,
                    // not when it is dismissed.
                    DisplayAlert(AppResources.Warning, AppResources.OverSummary, AppResources.Confirm);
                }

                OpenFlag = false;
            };
            imageConfirm.GestureRecognizers.Add(tConfirm);

            var OrderConfirm = new Label
            {
                Text = AppResources.OrderConfirm,//"确认开订??",
                FontSize = 10,
                TextColor = Color.Gray
            };

            var OrderView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 5,
                Children = {
                    imageConfirm,
                    OrderConfirm
                }
            };

            var OrderViewBackgroundLeft = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 15,
                Children = {
                    PriceViewSeparator,
                    OrderView
                }
            };

            var OrderViewBackground = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    PriceViewChange,
                    OrderViewBackgroundLeft }
            };

            var PriceViewFrame = new Frame
            {
                Padding = new Thickness(10, 5, 10, 10),
                BackgroundColor = Color.White,
                Content = OrderViewBackground
            };

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 10),
                BackgroundColor = Color.FromHex("#cccccc"),
                Children = { titleViewFrame, PriceViewFrame, bComment }
            };

            // Keeps these four views for DisComment_Clicked, which puts them into its own layout
            // in place of the original one.
            obLayout = new object[] {
                    titleView, titleViewFrame, PriceViewFrame, bComment
            };

            // 1001 is passed as the single parameter of the CheckAppVersion call.
            Object[] paraItem = { 1001 };
            // Takes the first element of the returned object array as the server version string.
            string serverVersion = Convert.ToString(((Object[])DependencyService.Get<FuncInterface>(DependencyFetchTarget.GlobalInstance).CheckAppVersion(wbsLoginItem, "CheckAppVersion", paraItem,false))[0]);
            // Strips "TB" and parses the rest as an integer, for example "TB20210901" gives
            // 20210901. Text that is not then a whole number makes Convert.ToInt32 throw.
            var iServer = Convert.ToInt32(serverVersion.Replace("TB", ""));

            // Servers older than 20210813 get a layout without bComment, so the comment button
            // never appears and DisComment_Clicked can't be reached.
            if (iServer < 20210813)
            {
                layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(10, 10, 10, 10),
                    BackgroundColor = Color.FromHex("#cccccc"),
                    Children = { titleViewFrame, PriceViewFrame }
                };
            }

            // Keeps the total in step with the quantity. Clearing the entry, or text that is not a
            // number such as a lone sign, writes "0" back, which fires this handler again, now
            // with "0", and sets the total to 0.
            Quantity.TextChanged += (sender, e) =>
            {
                // Receives the parsed quantity when TryParse succeeds.
                double dQuantity;
                if (double.TryParse(Quantity.Text, out dQuantity))
                {
                    // Total is quantity times the displayed price, for example "3" and "15.5" give
                    // "46.5".
                    PriceCount.Text = Convert.ToString(dQuantity * Convert.ToDouble(Price.Text));
                }
                else
                {
                    Quantity.Text = "0";
                    PriceCount.Text = "0";
                }

            };

            // A stored quantity of "0" opens the page at 1. The TextChanged handler is already
            // attached, so it also recomputes the total, and the next line sets the same value.
            if (Quantity.Text == "0")
            {
                Quantity.Text = "1";
                PriceCount.Text = Convert.ToString(Convert.ToDouble(Quantity.Text) * Convert.ToDouble(Price.Text));
            }

            // Device.OnPlatform gives 20 top padding on iOS and 0 on Android and Windows Phone.
            // titleView and layout are stacked inside a scroll view.
            Content = new ScrollView
            {
                Padding = new Thickness(10, Device.OnPlatform(20, 0, 0), 10, 5),
                Content = new StackLayout { Children = { titleView, layout },
                }
            };
        }

        /// <summary>
        /// Plus tap. Setting Quantity.Text triggers the TextChanged handler, which updates
        /// PriceCount.
        /// </summary>
        void OnTapGestureRecognizerTappedCountAdd(object sender, EventArgs args)
        {
            if (Quantity.Text != "")
            {
                // The text is parsed as a number, so a decimal quantity such as "2.5" gives "3.5".
                Quantity.Text = Convert.ToString(Convert.ToDouble(Quantity.Text) + 1);
            }
            else
            {
                // An empty entry is reset to "0" without adding 1, so the first tap after clearing
                // gives 0 and the next gives 1.
                Quantity.Text = "0";
                PriceCount.Text = "0";
            }
        }

        /// <summary>
        /// Minus tap, mirroring the plus tap. An empty entry resets to "0", and a value below 1 is
        /// left as it is.
        /// </summary>
        void OnTapGestureRecognizerTappedCountCut(object sender, EventArgs args)
        {
            if (Quantity.Text != "")
            {
                // Decrementing stops below 1, so the quantity never goes negative by tapping.
                if (Convert.ToDouble(Quantity.Text) >= 1)
                {
                    Quantity.Text = Convert.ToString(Convert.ToDouble(Quantity.Text) - 1);
                }
            }
            else
            {
                Quantity.Text = "0";
                PriceCount.Text = "0";
            }
        }
       
            
        /// <summary>
        /// Loads the next batch of vendor comments and rebuilds the page with a comment list
        /// between the detail frames. A null or empty result leaves the page as it is.
        /// </summary>
        private async void DisComment_Clicked(object sender, EventArgs e)
        {
            // Sends the vendor id, the row code as an integer and the current offset. The final
            // true flag is passed through to GetXmlData.
            string result = DependencyService.Get<FuncInterface>(DependencyFetchTarget.GlobalInstance).GetXmlData(wbsLoginItem, "GetCommentXml", new object[]
                                { oEipGroupBuyDetailItem.VendorId, Convert.ToInt32(oEipGroupBuyDetailItem.RowCode), count }, true);
            // The XML is passed through XmlForClass with the "EipVendorComment" class name before
            // parsing.
            result = XmlForClass(result, "EipVendorComment",true);

            if (!String.IsNullOrEmpty(result))
            {
                // Advances the offset only when something came back, so a failed fetch asks for
                // the same batch next time.
                count = count + 10;

                StringReader reader = new StringReader(result);

                // The serializer expects a root element named ArrayOfEipVendorComment holding the
                // list items.
                XmlSerializer serializer = new XmlSerializer(oEipVendComment.GetType(),
                    new XmlRootAttribute("ArrayOfEipVendorComment"));
                // Prohibiting DTD processing makes a document that contains a DTD throw an
                // XmlException instead of being parsed.
                XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
                oEipVendComment = (List<EipVendorComment>)serializer.Deserialize(xmlReader);

                for (int i = 0; i < oEipVendComment.Count; i++)
                {
                    // Shows only the first character of the name followed by "**", for example
                    // "Lee" becomes "L**".
                    var maskedName = oEipVendComment[i].PersonName.Substring(0, 1) + "**";
                    xProduct.Add(new CommentHistory(oEipVendComment[i].VendorId, oEipVendComment[i].ParentRowCode, oEipVendComment[i].ProdName, oEipVendComment[i].PersonId, maskedName, oEipVendComment[i].Comment, oEipVendComment[i].Score));
                }
            }
            // Stops before rebuilding when nothing has ever been loaded or this fetch returned
            // nothing. A later empty fetch keeps the earlier list on screen.
            if (xProduct.Count == 0 || String.IsNullOrEmpty(result)) { return; }
            // Each comment row is rendered by OrderPageItemCell.
            var buyCommentTemplate = new DataTemplate(typeof(OrderPageItemCell));

            var commentListView = new ListView
            {
                ItemsSource = xProduct,
                ItemTemplate = buyCommentTemplate,
				HasUnevenRows = true,
                SeparatorColor = Color.FromHex("#cccccc"),
            };

            var commentView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Children = {
                    commentListView
                }
            };

            // List height is fixed at 90 per row, for example 4 comments give 360. It grows each
            // time more comments are appended.
            var defaultHeight = xProduct.Count * 90;
            var relativeLayout = new RelativeLayout();

            // The list is pinned at the top left, stretched to the parent's width and given the
            // fixed height above.
            relativeLayout.Children.Add(
            commentListView,
            Constraint.Constant(0), //x
            Constraint.Constant(0), //y
            Constraint.RelativeToParent((parent) => {
                return parent.Width;
            }),
            Constraint.RelativeToParent((parent) =>
            {
                return defaultHeight;
            })
            );

            // Places the list between the detail frame, the price frame and the comment button
            // frame, reusing those views from obLayout.
            var commentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 10),
                BackgroundColor = Color.FromHex("#cccccc"),
                Children = { (Frame)obLayout[1], (Frame)obLayout[2], relativeLayout, (Frame)obLayout[3] }
            };

            // Replaces the whole page content on each click. titleView from obLayout stays at the
            // top, with the same padding rule as the constructor.
            Content = new ScrollView
            {
                Padding = new Thickness(10, Device.OnPlatform(20, 0, 0), 10, 5),
                VerticalOptions = LayoutOptions.Start,
                Content = new StackLayout { Children = { (StackLayout)obLayout[0], commentLayout },
                }
            };
        }
    }
}
