/*
 * Drives the app end to end through AppDriver against a server state, checking the group-buy list,
 * one buy's product detail, the order page and submitting. The private helpers chain: OpenDetail
 * signs in and selects a bill on BuyPage, OpenOrder selects a product row on that detail, Order
 * sets the quantity and taps Order.png, and Back pops back to the same detail instance. Screen
 * holds the queued dialog answers, the pages shown and the URIs the app opened, and the tests read
 * or fill it between steps.
 */
using System.Collections.Generic;
using System.Linq;
using AndroidHost;
using Xamarin.Forms;
using Xunit;

namespace RenveTra.Tests
{
    /// <summary>The open group buys, a group buy's detail, ordering and submitting.</summary>
    public class BuyTests
    {
        /// <summary>
        /// Reads the page's ListView and casts its ItemsSource to T, copying it into a list so
        /// later asserts index a snapshot.
        /// </summary>
        static List<T> Items<T>(AppDriver app, Page page)
        {
            return app.View<ListView>(page).ItemsSource.Cast<T>().ToList();
        }

        /// <summary>
        /// Finds the Image whose FileImageSource names file; an image with another source type
        /// gives null from the cast and never matches.
        /// </summary>
        static Image Picture(AppDriver app, Page page, string file)
        {
            return app.View<Image>(page, i => (i.Source as FileImageSource)?.File == file);
        }

        /// <summary>
        /// The bill number must appear on exactly one row, since Single throws when none or several
        /// carry it.
        /// </summary>
        static BuyDetailPage OpenDetail(AppDriver app, string billNo)
        {
            app.StartSignedIn();
            var buy = app.Shown<BuyPage>();
            var offer = Items<CanOrderListItem>(app, buy).Single(o => o.BillNo == billNo);
            app.Select(app.View<ListView>(buy), offer);
            return app.Shown<BuyDetailPage>();
        }

        /// <summary>
        /// Product names must be unique on the detail for Single to pick the row.
        /// </summary>
        static OrderPage OpenOrder(AppDriver app, BuyDetailPage detail, string product)
        {
            var row = Items<EipGroupBuyDetailItem>(app, detail).Single(p => p.ProdName == product);
            app.Select(app.View<ListView>(detail), row);
            return app.Shown<OrderPage>();
        }

        /// <summary>Sets the quantity and confirms the order, answering "buy now?".</summary>
        static void Order(AppDriver app, OrderPage order, string quantity, bool buyNow)
        {
            // The quantity Entry is told from the note Entry by its numeric keyboard; the note
            // Entry uses the Text keyboard.
            app.Do(() => app.View<Entry>(order, e => e.Keyboard == Keyboard.Numeric).Text = quantity);
            // The answer is queued before the tap because the tap raises the "buy now?" question
            // that takes it; true submits at once, false keeps the order on the detail.
            Screen.Answers.Enqueue(buyNow);
            app.Tap(Picture(app, order, "Order.png"));
        }

        [Fact]
        public void TheBuyListShowsCountdownHotAndBoughtMarksAndRefreshes()
        {
            using (var app = new AppDriver())
            {
                app.StartSignedIn();
                var buy = app.Shown<BuyPage>();
                var offers = Items<CanOrderListItem>(app, buy);
                // Three offers in this order, each counting down in a different unit, with 2 days
                // left on the first.
                Assert.Equal(new[] { "GB20261201", "GB20261202", "GB20261203" }, offers.Select(o => o.BillNo));
                Assert.Equal(new[] { "天", "小時", "分鐘" }, offers.Select(o => o.CountDownUnits));
                Assert.Equal("2", offers[0].CountDown);
                Assert.Equal(new[] { true, false, true }, offers.Select(o => o.IsHot));
                Assert.Equal(new[] { true, true, false }, offers.Select(o => o.StoreBuyFlag));
                // The first offer has 2 people and 6 units ordered.
                Assert.Equal(new[] { "2", "6" }, new[] { offers[0].TotalPsn, offers[0].TotalQty });

                var list = app.View<ListView>(buy);
                app.Do(() => list.RefreshCommand.Execute(null));
                // The refresh builds a new ListView, so the wait compares instances and also waits
                // for IsRefreshing to end before items are read.
                app.WaitFor(() => app.View<ListView>(buy) != list && !app.View<ListView>(buy).IsRefreshing, "a refreshed list");
                // RefreshTime answers true for a bill in the list and false for an unknown one.
                Assert.True(app.Do(() => buy.RefreshTime("GB20261202")));
                Assert.False(app.Do(() => buy.RefreshTime("GB20261299")));
                Assert.Equal(3, Items<CanOrderListItem>(app, buy).Count);
            }
        }

        [Fact]
        public void TheDetailShowsProductsTotalsStarsAndOpensTheVendorSite()
        {
            using (var app = new AppDriver())
            {
                var detail = OpenDetail(app, "GB20261201");
                Assert.Equal("年終禮盒團購", detail.Title);
                var products = Items<EipGroupBuyDetailItem>(app, detail);
                Assert.Equal(new[] { "鳳梨酥禮盒", "牛軋糖禮盒", "茶葉禮盒" }, products.Select(p => p.ProdName));
                // A TotalPrice of 700 at a price of 350 corresponds to a quantity of 2.
                Assert.Equal(new[] { "350", "700" }, new[] { products[0].Price, products[0].TotalPrice });
                Assert.Equal("★★★★☆(4.2)", products[0].StarImage);
                // A product without a rating has no star string at all, not an empty one.
                Assert.Null(products[2].StarImage);
                app.Tap(app.View<Label>(detail, l => l.Text == "http://www.example.com/giftbox"));
                // Screen.OpenedUris collects what the app asked to open, so the wait confirms the
                // tap reached the launch.
                app.WaitFor(() => Screen.OpenedUris.Contains(new System.Uri("http://www.example.com/giftbox")), "the vendor site opened");
            }
        }

        [Fact]
        public void OrderingAProductCountsTheTotalAndLoadsCommentsTenAtATime()
        {
            using (var app = new AppDriver())
            {
                var detail = OpenDetail(app, "GB20261201");
                var order = OpenOrder(app, detail, "茶葉禮盒");
                var quantity = app.View<Entry>(order, e => e.Keyboard == Keyboard.Numeric);
                // Two labels use size 24; excluding the caption text leaves the one holding the
                // amount.
                var total = app.View<Label>(order, l => l.FontSize == 24 && l.Text != "總金額");
                Assert.Equal(new[] { "1", "600" }, new[] { quantity.Text, total.Text });
                app.Tap(Picture(app, order, "CountAdd.png"));
                app.Tap(Picture(app, order, "CountAdd.png"));
                app.Tap(Picture(app, order, "CountCut.png"));
                // Add, add, cut: 1 → 3 → 2, and 2 × 600 = 1200.
                Assert.Equal(new[] { "2", "1200" }, new[] { quantity.Text, total.Text });
                app.Do(() => quantity.Text = "-");
                // A text that is not a number resets both quantity and total to 0.
                Assert.Equal(new[] { "0", "0" }, new[] { quantity.Text, total.Text });
                app.Do(() => quantity.Text = "2.5");
                app.Tap(Picture(app, order, "CountAdd.png"));
                // Fractions are kept: 2.5 + 1 = 3.5, and 3.5 × 600 = 2100.
                Assert.Equal(new[] { "3.5", "2100" }, new[] { quantity.Text, total.Text });

                // Returns to the same detail instance before opening the pineapple box.
                order = OpenOrder(app, Back(app, order, detail), "鳳梨酥禮盒");
                app.Press(order, "查看評論");
                // The first press loads ten comments; the second adds the remaining two of twelve.
                app.WaitFor(() => Items<CommentHistory>(app, order).Count == 10, "the first ten comments");
                Assert.Equal("曾**", Items<CommentHistory>(app, order)[0].PersonName);
                app.Press(order, "查看評論");
                app.WaitFor(() => Items<CommentHistory>(app, order).Count == 12, "the last two comments");

                // The note typed here is what later shows as the row's OrderSummary.
                app.Do(() => app.View<Entry>(order, e => e.Keyboard == Keyboard.Text).Text = "包裝好");
                // false keeps the order on the detail without submitting, so BuyDetailPage comes
                // back.
                Order(app, order, "3", false);
                app.Alert("是否立即購買?");
                app.Shown<BuyDetailPage>();
                var row = Items<EipGroupBuyDetailItem>(app, detail)[0];
                // 3 × 350 = 1050, and the row switches to the bought picture.
                Assert.Equal(new[] { "3", "包裝好", "1050", "BuyYes.png" }, new[] { row.Quantity, row.OrderSummary, row.TotalPrice, row.BuyPng });
            }
        }

        /// <summary>
        /// Pops the given page and waits for the exact detail instance passed in, so callers keep
        /// using it.
        /// </summary>
        static BuyDetailPage Back(AppDriver app, Page page, BuyDetailPage detail)
        {
            app.Do(() => page.Navigation.PopAsync());
            return app.Shown<BuyDetailPage>(p => p == detail);
        }

        /// <summary>
        /// Quantity 6 is refused and 4 accepted for the pineapple box, 30 refused and 29 accepted
        /// for the nougat, and the tea box takes 1000.
        /// </summary>
        [Theory]
        [InlineData("鳳梨酥禮盒", "6", true)]
        [InlineData("鳳梨酥禮盒", "4", false)]
        [InlineData("牛軋糖禮盒", "30", true)]
        [InlineData("牛軋糖禮盒", "29", false)]
        [InlineData("茶葉禮盒", "1000", false)]
        public void ALimitedProductRefusesMoreThanItsCapsAndAnUnlimitedOneAnything(string product, string quantity, bool refused)
        {
            using (var app = new AppDriver())
            {
                var detail = OpenDetail(app, "GB20261201");
                Order(app, OpenOrder(app, detail, product), quantity, false);
                app.Alert(refused ? "超過限購數量!" : "是否立即購買?");
                // A refused order leaves OrderPage on top; an accepted one returns to the detail.
                if (refused)
                    Assert.IsType<OrderPage>(Screen.Shown.Last());
                else
                    app.Shown<BuyDetailPage>();
            }
        }

        [Fact]
        public void SubmittingStoresTheOrderReloadsTheListAndClosesTheDetail()
        {
            using (var app = new AppDriver())
            {
                var detail = OpenDetail(app, "GB20261203");
                // true submits at once, after which the app goes back to BuyPage.
                Order(app, OpenOrder(app, detail, "蜜蘋果 一箱"), "1", true);
                var buy = app.Shown<BuyPage>();
                // The list reloads after the submit, so the wait watches the StoreBuyFlag of the
                // bill that started false.
                app.WaitFor(() => Items<CanOrderListItem>(app, buy).Single(o => o.BillNo == "GB20261203").StoreBuyFlag, "the group buy marked bought");
                // Reads the stored history straight from the server state as staff, independent of
                // the app's views.
                string history = (string)app.State.ExecuteProc(AppDriver.DB, "staff", "1234", "EIPGroupBuySetOut", "GetOrderRecordAppEx", new object[] { "", "OrderTime Desc", 1, 1, true });
                Assert.Contains("<ProdName>蜜蘋果 一箱</ProdName><Price>900</Price><PersonId>staff</PersonId><PersonName>王小明</PersonName><Quantity>1</Quantity>", history);
            }
        }

        [Fact]
        public void ARefusedSubmitShowsTheServersMessageAndTheOrderCanBeChangedAndSentAgain()
        {
            using (var app = new AppDriver())
            {
                var detail = OpenDetail(app, "GB20261201");
                // This first order of 3 nougat boxes stays on the detail, not yet submitted.
                Order(app, OpenOrder(app, detail, "牛軋糖禮盒"), "3", false);
                app.Shown<BuyDetailPage>();
                // Another account takes 29 of row 2 directly on the server, so the 3 kept in the
                // app no longer fit.
                app.State.ExecuteProc(AppDriver.DB, "mei", "1234", "EIPGroupBuySetOut", "SQLOrderApp", new object[] { 0,
                    "<NewDataSet><EipGroupBuySetOut><BillNo>GB20261201</BillNo></EipGroupBuySetOut><EipGroupBuyDetail><RowId>2</RowId><Quantity>29</Quantity></EipGroupBuyDetail></NewDataSet>" });
                // Taps the StackLayout carrying a gesture recognizer to submit; the server's
                // refusal text is shown as the alert.
                app.Tap(app.View<StackLayout>(detail, s => s.GestureRecognizers.Count > 0));
                app.Alert("牛軋糖禮盒: only 1 left.");

                // Ordering 1 fits what is left and submits at once.
                Order(app, OpenOrder(app, detail, "牛軋糖禮盒"), "1", true);
                app.Shown<BuyPage>();
                string record = (string)app.State.ExecuteProc(AppDriver.DB, "staff", "1234", "EIPGroupBuySetOut", "GetDataTableAppEx", new object[] { "", "GB20261201" });
                Assert.Contains("<ProdName>牛軋糖禮盒</ProdName>", record);
                // The record pairs this account's quantity 1 with QtySum 29 and PsnSum 2 for the
                // nougat.
                Assert.Contains("<QtySum>29</QtySum><PsnSum>2</PsnSum><Quantity>1</Quantity>", record);
            }
        }
    }
}
