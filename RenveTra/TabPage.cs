/*
 * Builds the main tabbed page from one BuyPage and two ShowPage tabs, created with "List" and
 * "Hist", then selects the tab named by the caller's tag.
 */
using Xamarin.Forms;

namespace RenveTra
{
    public class TabPage : Xamarin.Forms.TabbedPage
    {
        public TabPage(string sTag)
        {
            Title = AppResources.RenveTra;

            this.Children.Add(new BuyPage()
            {
                Icon = "buy.png",
                Title = AppResources.BuyPage
            });

            this.Children.Add(new ShowPage("List")
            {
                Icon = "list.png",
                Title = AppResources.ListPage
            });
            this.Children.Add(new ShowPage("Hist")
            {
                Icon = "hist.png",
                Title = AppResources.HistPage
            });

            //根据tag显示画面
            if (sTag == "BuyPage")
            {
                // The indices follow the order of the Add calls above. The tag match is
                // case-sensitive, and an unmatched or null tag leaves CurrentPage as it was.
                CurrentPage = Children[0];
            }
            else if (sTag == "ListPage")
            {
                CurrentPage = Children[1];
            }
            else if (sTag == "HistPage")
            {
                CurrentPage = Children[2];
            }
        }
    }
}
