/*
 * Opens the current-orders or history tab from the menu and works with the PsnOrderHistoryItem
 * rows of its ListView, opening a row's ShowDetailPage to cancel an order or edit its comment.
 * Server state is read and changed through ExecuteProc as staff, both to set up comments and
 * cancellations behind the app's back and to check what the app stored.
 */
using System.Collections.Generic;
using System.Linq;
using AndroidHost;
using Xamarin.Forms;
using Xunit;

namespace RenveTra.Tests
{
    /// <summary>Current orders and order history.</summary>
    public class ShowTests
    {
        /// <summary>
        /// Both tabs are ShowPage; the title picks the tab and the page only counts once its
        /// Content is a ListView.
        /// </summary>
        static ShowPage OpenTab(AppDriver app, string menuTag)
        {
            app.StartSignedIn();
            app.Menu(menuTag);
            return app.Shown<ShowPage>(p => p.Title == (menuTag == "ListPage" ? "目前訂單" : "歷史訂單") && p.Content is ListView);
        }

        static List<PsnOrderHistoryItem> Lines(AppDriver app, ShowPage page)
        {
            // Reads ItemsSource inside app.Do and copies it, so later asserts use a snapshot.
            return app.Do(() => ((ListView)page.Content).ItemsSource.Cast<PsnOrderHistoryItem>().ToList());
        }

        /// <summary>
        /// A bill and row can appear more than once with different summaries, so summary is part of
        /// the match; "" picks the line without one.
        /// </summary>
        static ShowDetailPage OpenLine(AppDriver app, ShowPage page, string billNo, string rowCode, string summary = "")
        {
            var line = Lines(app, page).First(l => l.BillNo == billNo && l.FromRowId == rowCode && l.Summary == summary);
            app.Select((ListView)page.Content, line);
            return app.Shown<ShowDetailPage>();
        }

        /// <summary>
        /// Returns the stored rating and text for one order line; {0, ""} means no comment.
        /// </summary>
        static object[] Comment(AppDriver app, string billNo, int rowCode, string orderTime)
        {
            return (object[])app.State.ExecuteProc(AppDriver.DB, "staff", "1234", "EIPGroupBuySetOut", "GetComment", new object[] { billNo, rowCode, orderTime });
        }

        [Fact]
        public void CancellingACurrentOrderRemovesItsCommentAndTheLine()
        {
            using (var app = new AppDriver())
            {
                var list = OpenTab(app, "ListPage");
                var lines = Lines(app, list);
                Assert.Equal(new[] { "GB20261202", "GB20261201" }, lines.Select(l => l.BillNo));
                Assert.EndsWith(" 下訂", lines[0].OrderTime);
                // OrderTimeOriginal is the raw time passed to the server as part of the comment
                // key.
                string orderTime = lines[1].OrderTimeOriginal;
                // Stores a rating of 4 on the line about to be cancelled.
                app.State.ExecuteProc(AppDriver.DB, "staff", "1234", "EIPGroupBuySetOut", "UpdComment", new object[] { "V001", "鳳梨酥禮盒", 5001, "GB20261201", "staff", 4, "好", orderTime });

                var detail = OpenLine(app, list, "GB20261201", "5001", "送客戶");
                // The detail's single toolbar item runs the cancel.
                app.Do(() => detail.ToolbarItems.Single().Command.Execute(null));
                app.WaitFor(() => Screen.Shown.Contains(list) && Lines(app, list).Count == 1, "the cancelled line gone from the list");
                // Cancelling also deleted the comment.
                Assert.Equal(new object[] { 0, "" }, Comment(app, "GB20261201", 5001, orderTime));
            }
        }

        [Fact]
        public void ARefusedCancelShowsAMessage()
        {
            using (var app = new AppDriver())
            {
                var list = OpenTab(app, "ListPage");
                var detail = OpenLine(app, list, "GB20261202", "5102");
                var line = Lines(app, list)[0];
                app.State.ExecuteProc(AppDriver.DB, "staff", "1234", "EIPGroupBuySetOut", "UpdComment", new object[] { "V002", "曼特寧 半磅", 5102, "GB20261202", "staff", 3, "香", line.OrderTimeOriginal });
                // Cancels the line on the server first, which returns "1", so the app's own cancel
                // then fails.
                Assert.Equal("1", app.State.ExecuteProc(AppDriver.DB, "staff", "1234", "EIPGroupBuySetOut", "CancelOneBookApp", new object[] { "GB20261202", 5102, long.Parse(line.OrderTimeOriginal) }));
                app.Do(() => detail.ToolbarItems.Single().Command.Execute(null));
                app.Alert("取消訂購失敗!");
                // The detail stays on top and the comment is untouched.
                Assert.Same(detail, Screen.Shown.Last());
                Assert.Equal(new object[] { 3, "香" }, Comment(app, "GB20261202", 5102, line.OrderTimeOriginal));
            }
        }

        [Fact]
        public void HistoryPagesWithMoreAndAnyLoadedLineShowsAndSavesItsComment()
        {
            using (var app = new AppDriver())
            {
                var hist = OpenTab(app, "HistPage");
                // The first load shows 20 lines; pressing more adds the last 6.
                Assert.Equal(20, Lines(app, hist).Count);
                app.Press(hist, "更多...");
                Assert.Equal(26, Lines(app, hist).Count);
                // With nothing left to load, the footer holding the button is removed.
                Assert.Null(app.Do(() => ((ListView)hist.Content).Footer));

                var detail = OpenLine(app, hist, "GB20261102", "7001");
                var editor = app.View<Editor>(detail);
                Assert.Equal("油品不錯", editor.Text);
                app.Do(() => editor.Text = "油品很好");
                app.Press(detail, "保存");
                // The wait rereads the comment until the edit arrives on the server.
                app.WaitFor(() => (string)Comment(app, "GB20261102", 7001, Lines(app, hist).First(l => l.FromRowId == "7001" && l.Summary == "").OrderTimeOriginal)[1] == "油品很好", "the comment saved");

                app.Do(() => detail.Navigation.PopAsync());
                app.Shown<ShowPage>(p => p == hist);
                app.Press(hist, "更多...");
                // Lines loaded by the second page open their comment too.
                Assert.Equal("很好用", app.View<Editor>(OpenLine(app, hist, "GB20261101", "6001")).Text);
            }
        }
    }
}
