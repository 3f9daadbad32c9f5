namespace RenveTra
{
    /// <summary>
    /// About page in Simplified Chinese, for a zh-CN device.
    /// </summary>
    public class AboutPage_CHS : AboutPage_CHT
    {
        public AboutPage_CHS() : base("员工团购 App\n版本: {0}\n\n浏览公司的团购活动、下订商品、查询当前订单与历史订单，并对购买过的商品留下评论。")
        {
        }
    }
}
