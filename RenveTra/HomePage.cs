using Xamarin.Forms;

namespace RenveTra
{
	/// <summary>
	/// Home page that pairs the slide-out menu with the content page that was selected.
	/// </summary>
	public class HomePage :MasterDetailPage
	{
		public HomePage()
		{
			//Master/菜单页面
			var menuPage = new HomeMenuPage();
			//响应菜单选择项
			menuPage.OnMenuSelect = (menuDetailPage) => {
				// A new NavigationPage is built on each selection, so the previous navigation
				// stack is dropped.
				Detail = new NavigationPage(menuDetailPage); //显示菜单对应的内容
				if (CanChangeIsPresented) IsPresented = false; //收起菜单; split mode (tablet) keeps it shown
			};
			//响应菜单选择--不在主面板上显示的页面
			menuPage.OnMenuSelectNoTab = (menuDetailPage) => {
				Detail = new NavigationPage(menuDetailPage); //显示菜单对应的内容
				if (CanChangeIsPresented) IsPresented = false; //收起菜单; split mode (tablet) keeps it shown
			};

			Master = menuPage;
			// At startup, before anything is selected, the content is the tab page opened on
			// "BuyPage".
			Detail = new NavigationPage(new TabPage("BuyPage"));
			MasterBehavior = MasterBehavior.Split;

		}

	}
}
