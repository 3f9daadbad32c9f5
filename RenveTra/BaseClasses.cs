/*
 * Defines the app's shared data shapes. Three static classes hold process-wide state: login
 * settings, a version string and a purchase-selection flag. Every reader sees the last value
 * written, and nothing resets them. Most other classes are flat records whose numbers, dates and
 * flags are typed as strings, and none of them parse those values. The *Item classes,
 * CommentHistory and OrderItem take every value through one positional constructor and expose a
 * trimmed set of fields for list binding, turning some text flags into bool. MenuItem holds page
 * factories, so no page is built until one of its delegates is invoked.
 */
using System;

namespace RenveTra
{
    /// <summary>
    /// 登录参数
    /// </summary>
    public static class LoginItem
    {
        /// <summary>
        /// 接口URL
        /// </summary>
        public static string Url { get; set; }
        /// <summary>
        /// DB库名
        /// </summary>
        public static string DBName { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public static string Account { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public static string Password { get; set; }
        /// <summary>
        /// 语言
        /// </summary>
        public static string Lang { get; set; }
        /// <summary>
        /// 密码是否保留
        /// </summary>
        public static bool PassKeep { get; set; }
        /// <summary>
        /// 是否已登录成功
        /// </summary>
        public static bool IsPass { get; set; }
    }

    /// <summary>
    /// 参数
    /// </summary>
    public static class Parameter
    {
        /// <summary>
        /// 版本
        /// </summary>
        public static string Version { get; set; }
    }

    /// <summary>
    /// 标记
    /// </summary>
    public static class StatusFlag
    {
        /// <summary>
        /// 商品是否选中
        /// </summary>
        public static bool BuyCheck { get; set; }
    }

    /// <summary>
    /// WebService登录参数
    /// </summary>
    public class wbsLoginItem
    {
        /// <summary>
        /// Instance counterpart of the static LoginItem, with the same seven property names and
        /// types. Unlike the static class, several copies can exist, each with its own values.
        /// Nothing in these classes copies values between the two.
        /// </summary>
        public string Url { get; set; }
        public string DBName { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string Lang { get; set; }
        public bool PassKeep { get; set; }
        public bool IsPass { get; set; }
    }

    /// <summary>
    /// 团购订单主体
    /// </summary>
    public class EipGroupBuySetOut
    {
        /// <summary>
        /// BillNo also appears on the detail, list, history and add-on order records and on the
        /// *Item classes. It is the field those rows share with this header, and they are matched
        /// by exact text.
        /// </summary>
        public string BillNo { get; set; }
        public string BillDate { get; set; }
        public string PatternId { get; set; }
        public string PatternName { get; set; }
        public string OrgId { get; set; }
        public string OrgName { get; set; }
        public string CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string VendorId { get; set; }
        public string VendorName { get; set; }
        public string VendorRemark { get; set; }
        public string WebSite { get; set; }
        public string VInternalId { get; set; }
        public string GroupBuyName { get; set; }
        /// <summary>
        /// StaT, FinT and GetT are kept as text like every other time field here, so comparing or
        /// sorting them needs parsing by the reader.
        /// </summary>
        public string StaT { get; set; }
        public string FinT { get; set; }
        public string GetT { get; set; }
        public string ViewPower { get; set; }
        public string RecvObjects { get; set; }
        public string OrganizerId { get; set; }
        public string OrgPersonName { get; set; }
        public string DeptId { get; set; }
        public string DeptName { get; set; }
        public string InternalId { get; set; }
        /// <summary>
        /// isBuy is text rather than bool. Its lowercase spelling is its real property name, so any
        /// lookup or binding by name must use it exactly as written.
        /// </summary>
        public string isBuy { get; set; }
    }

    /// <summary>
    /// 团购订单明细
    /// </summary>
    public class EipGroupBuyDetail
    {
        /// <summary>
        /// BillNo ties each detail row to its EipGroupBuySetOut header. PersonId and VendorId are
        /// text as well.
        /// </summary>
        public string BillNo { get; set; }
        public string PersonId { get; set; }
        public string FromRowId { get; set; }
        public string ProdName { get; set; }
        public string Price { get; set; }
        public string LimitQty { get; set; }
        /// <summary>
        /// IsLimit is text here, while EipGroupBuyDetailItem takes IsLimit as a bool, so code
        /// building the item decides how this string maps to true or false.
        /// </summary>
        public string IsLimit { get; set; }
        public string PsnLimit { get; set; }
        public string Summary { get; set; }
        public string HasAccessory { get; set; }
        public string RowNo { get; set; }
        /// <summary>
        /// RowId and RowCode are separate values. OrderItem keeps both, while EipGroupBuyDetailItem
        /// carries only RowCode forward.
        /// </summary>
        public string RowId { get; set; }
        public string VendorId { get; set; }
        public string QtySum { get; set; }
        public string PsnSum { get; set; }
        public string Quantity { get; set; }
        public string OrderSummary { get; set; }
        public string PicFullName { get; set; }
        public string RowCode { get; set; }
        /// <summary>
        /// Score is the only non-string property of this record, a decimal. PsnOrderHistory,
        /// CommentHistory and EipVendorComment keep Score as text instead.
        /// </summary>
        public decimal Score { get; set; }
    }

    /// <summary>
    /// 当前团购总表
    /// </summary>
    public class CanOrderList
    {
        /// <summary>
        /// The widest record here. CanOrderListItem keeps only part of it, and that item's
        /// CountDown, CountDownUnits and StoreBuyFlag have no field of the same name in this class,
        /// so whoever builds the item supplies them.
        /// </summary>
        public string BillNo { get; set; }
        public string BillDate { get; set; }
        public string PatternId { get; set; }
        public string PatternName { get; set; }
        public string AutoMl { get; set; }
        public string UseEM { get; set; }
        public string UseMail { get; set; }
        public string SumDays { get; set; }
        public string OrgId { get; set; }
        public string OrgName { get; set; }
        public string CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string VendorId { get; set; }
        public string VendorName { get; set; }
        public string VendorRemark { get; set; }
        public string WebSite { get; set; }
        public string VInternalId { get; set; }
        public string TelNo { get; set; }
        /// <summary>
        /// IsHot is text here but a bool on CanOrderListItem, so the conversion happens wherever
        /// the item is constructed.
        /// </summary>
        public string IsHot { get; set; }
        public string GroupBuyName { get; set; }
        public string StaT { get; set; }
        public string FinT { get; set; }
        public string GetT { get; set; }
        public string ViewPower { get; set; }
        public string RecvObjects { get; set; }
        public string IsStop { get; set; }
        public string OrganizerId { get; set; }
        public string OrgPersonName { get; set; }
        public string DeptId { get; set; }
        public string DeptName { get; set; }
        public string CreatorId { get; set; }
        public string CreatorName { get; set; }
        public string CreateTime { get; set; }
        public string LastOperatorId { get; set; }
        public string LastOperatorName { get; set; }
        public string LastOperateTime { get; set; }
        public string Remark { get; set; }
        public string AttachementCount { get; set; }
        public string InternalId { get; set; }
        public string HasPostil { get; set; }
        public string TimesPrinted { get; set; }
        public string TimesEmailSend { get; set; }
        public string TimesExported { get; set; }
        public string PermitterId { get; set; }
        public string PermitterName { get; set; }
        public string PermitTime { get; set; }
        public string PermitState { get; set; }
        public string FlowState { get; set; }
        public string VaryState { get; set; }
        public string MergeOutState { get; set; }
        public string IsInUsed { get; set; }
        public string AuthorizedId { get; set; }
        public string AuthorizedName { get; set; }
        public string CurrentState { get; set; }
        public string EndOperatorId { get; set; }
        public string EndOperatorName { get; set; }
        public string EndTime { get; set; }
        public string AccessoryId { get; set; }
        /// <summary>
        /// PsnSum, TotalPsn and TotalQty are counts held as text. CanOrderListItem passes TotalPsn
        /// and TotalQty on as strings without parsing them.
        /// </summary>
        public string PsnSum { get; set; }
        public string TotalPsn { get; set; }
        public string TotalQty { get; set; }
        public string DD { get; set; }
        public string HH { get; set; }
        public string MM { get; set; }
        public string PicFullName { get; set; }
        public string Dir { get; set; }
        public string FOrgId { get; set; }
        public string FOrgName { get; set; }
        public string WebPath { get; set; }
    }

    /// <summary>
    /// 订单历史
    /// </summary>
    public class PsnOrderHistory
    {
        /// <summary>
        /// Per-person history row combining header fields (vendor, pattern, times) with one product
        /// line. FromRowId and FromRowCode hold the row identifiers of the source detail row.
        /// </summary>
        public string BillNo { get; set; }
        public string VendorId { get; set; }
        public string VendorName { get; set; }
        public string PatternId { get; set; }
        public string PatternName { get; set; }
        public string GroupBuyName { get; set; }
        public string StaT { get; set; }
        public string FinT { get; set; }
        public string GetT { get; set; }
        public string OrderTime { get; set; }
        public string DeptId { get; set; }
        public string DeptName { get; set; }
        public string FromRowId { get; set; }
        public string ProdName { get; set; }
        public string Price { get; set; }
        public string CompanyId { get; set; }
        public string OrgName { get; set; }
        public string NativeCurrId { get; set; }
        public string PersonId { get; set; }
        public string PersonName { get; set; }
        public string AegetId { get; set; }
        public string AgentName { get; set; }
        public string Quantity { get; set; }
        public string Summary { get; set; }
        /// <summary>
        /// IsDel is a string flag, as on BillSubOrder. Its accepted values are not fixed anywhere
        /// in this class.
        /// </summary>
        public string IsDel { get; set; }
        /// <summary>
        /// Money is kept as received and flows unchanged into PsnOrderHistoryItem.Money, which
        /// ShowItemCell binds to a label by that name.
        /// </summary>
        public string Money { get; set; }
        public string ProdSummary { get; set; }
        public string PicFullName { get; set; }
        public string PsnLimit { get; set; }
        public string FromRowCode { get; set; }
        /// <summary>
        /// Score is text here, unlike the decimal Score on EipGroupBuyDetail, so numeric use needs
        /// parsing and a failed parse must be handled by the reader.
        /// </summary>
        public string Score { get; set; }
    }

    /// <summary>
    /// 追加订单
    /// </summary>
    public class BillSubOrder
    {
        /// <summary>
        /// Shares the order fields of PsnOrderHistory but also carries the per-product limit fields
        /// (LimitQty, IsLimit, PsnLimit) and a changer pair. All of them are typed as text.
        /// </summary>
        public string BillNo { get; set; }
        public string FromRowId { get; set; }
        public string ProdName { get; set; }
        public string Price { get; set; }
        public string LimitQty { get; set; }
        public string IsLimit { get; set; }
        public string PsnLimit { get; set; }
        public string CompanyId { get; set; }
        public string OrgName { get; set; }
        public string PersonId { get; set; }
        public string PersonName { get; set; }
        public string AegetId { get; set; }
        public string AgentName { get; set; }
        public string DeptId { get; set; }
        public string DeptName { get; set; }
        /// <summary>
        /// Quantity is text, so any arithmetic on it requires parsing first.
        /// </summary>
        public string Quantity { get; set; }
        public string Summary { get; set; }
        public string OrderTime { get; set; }
        public string IsDel { get; set; }
        public string ChangerId { get; set; }
        public string ChengerName { get; set; }
        public string PicFullName { get; set; }
    }

    /// <summary>
    /// 团购订单主体绑定
    /// </summary>
    public class EipGroupBuySetOutItem
    {
        /// <summary>
        /// Takes only the bill number and group-buy name out of EipGroupBuySetOut. Both setters
        /// stay public, so either value can still change after construction.
        /// </summary>
        public EipGroupBuySetOutItem(string sBillNo, string sGroupBuyName)
        {
            BillNo = sBillNo;
            GroupBuyName = sGroupBuyName;
        } 
        public string BillNo { get; set; }
        public string GroupBuyName { get; set; }
        }

    /// <summary>
    /// 团购订单明细绑定
    /// </summary>
    public class EipGroupBuyDetailItem
    {
        /// <summary>
        /// Every property except StarImage is assigned from a parameter. StarImage stays null until
        /// set afterwards. Thirteen of the sixteen parameters are strings matched by position, so
        /// swapping two of them compiles without error and puts values in the wrong fields.
        /// </summary>
        public EipGroupBuyDetailItem(string sPicFullName, string sProdName, string sPrice, string sTotalPrice, string sSummary, bool sIsLimit, string sLimitQty, string sPsnLimit, string sQtySum, string sPsnSum, string sQuantity, string sOrderSummary, string sBuyPng ,decimal score, string sRowCode,string sVendorId)
        {
            PicFullName = sPicFullName;
            ProdName = sProdName;
            Price = sPrice;
            // TotalPrice has no counterpart on EipGroupBuyDetail. It arrives already formatted as
            // text, and nothing here checks it against Price or Quantity.
            TotalPrice = sTotalPrice;
            Summary = sSummary;
            IsLimit = sIsLimit;
            LimitQty = sLimitQty;
            PsnLimit = sPsnLimit;
            QtySum = sQtySum;
            PsnSum = sPsnSum;
            Quantity = sQuantity;
            OrderSummary = sOrderSummary;
            BuyPng = sBuyPng;
            // Score keeps the decimal type of EipGroupBuyDetail.Score, so it can be copied across
            // without conversion.
            Score = score;
            RowCode = sRowCode;
            VendorId = sVendorId;
        }
        public string PicFullName { get; set; }
        public string ProdName { get; set; }
        public string Price { get; set; }
        public string TotalPrice { get; set; }
        public string Summary { get; set; }
        public bool IsLimit { get; set; }
        public string LimitQty { get; set; }
        public string PsnLimit { get; set; }
        public string QtySum { get; set; }
        public string PsnSum { get; set; }
        public string Quantity { get; set; }
        public string OrderSummary { get; set; }
        public string BuyPng { get; set; }
        public decimal Score { get; set; }
        public string RowCode { get; set; }
        public string VendorId { get; set; }
        /// <summary>
        /// StarImage has no constructor parameter, so each item starts with it null.
        /// </summary>
        public string StarImage { get; set; }
    }

    /// <summary>
    /// 当前团购订单汇总绑定
    /// </summary>
    public class CanOrderListItem
    {
        /// <summary>
        /// Copies all sixteen arguments to the properties of matching name. The two bool flags sit
        /// at positions nine and fourteen among fourteen strings, which makes a misplaced argument
        /// easy to miss.
        /// </summary>
        public CanOrderListItem(string sPicFullName, string sBillNo, string sOrgPersonName, string sStaT, string sFinT, string sWebSite, string sGroupBuyName, string sPatternName, bool bStoreBuyFlag, string sTotalPsn, string sTotalQty, string sCountDown, string sCountDownUnits, bool bIsHot, string sVendorRemark,string sDir)
        {
            PicFullName = sPicFullName;
            BillNo = sBillNo;
            OrgPersonName = sOrgPersonName;
            StaT = sStaT;
            FinT = sFinT;
            WebSite = sWebSite;
            GroupBuyName = sGroupBuyName;
            PatternName = sPatternName;
            StoreBuyFlag = bStoreBuyFlag;
            TotalPsn = sTotalPsn;
            TotalQty = sTotalQty;
            CountDown = sCountDown;
            CountDownUnits = sCountDownUnits;
            IsHot = bIsHot;
            VendorRemark = sVendorRemark;
            Dir = sDir;
        }
        public string PicFullName { get; set; }
        public string BillNo { get; set; }
        public string OrgPersonName { get; set; }
        public string StaT { get; set; }
        public string FinT { get; set; }
        public string WebSite { get; set; }
        public string GroupBuyName { get; set; }
        public string PatternName { get; set; }
        /// <summary>
        /// StoreBuyFlag has no field on CanOrderList, so its value comes entirely from the code
        /// building this item.
        /// </summary>
        public bool StoreBuyFlag { get; set; }
        public string TotalPsn { get; set; }
        public string TotalQty { get; set; }
        /// <summary>
        /// CountDown and CountDownUnits are separate strings, so the number and its unit can be
        /// bound to different elements.
        /// </summary>
        public string CountDown { get; set; }
        public string CountDownUnits { get; set; }
        public bool IsHot { get; set; }
        public string VendorRemark { get; set; }
        public string Dir { get; set; }
    }

    /// <summary>
    /// 订单历史绑定
    /// </summary>
    public class PsnOrderHistoryItem
    {
        /// <summary>
        /// Takes two order times, OrderTimeOriginal and OrderTime, as independent strings. Nothing
        /// here keeps them consistent with each other.
        /// </summary>
        public PsnOrderHistoryItem(string sPicFullName, string sBillNo, string sProdName, string sVendorName, string sQuantity, string sMoney, string sOrderTimeOriginal, string sOrderTime, string sFinT, string sFromRowId, string sProdSummary, string sPsnLimit, string sSummary, string sPrice)
        {
            PicFullName = sPicFullName;
            BillNo = sBillNo;
            ProdName = sProdName ;
            VendorName = sVendorName;
            Quantity = sQuantity;
            Money = sMoney;
            OrderTimeOriginal = sOrderTimeOriginal;
            OrderTime = sOrderTime;
            FinT = sFinT;
            FromRowId = sFromRowId;
            ProdSummary = sProdSummary;
            PsnLimit = sPsnLimit;
            Summary = sSummary;
            Price = sPrice;
        }
        /// <summary>
        /// PicFullName, ProdName, VendorName, Quantity, Money, OrderTime and FinT match the paths
        /// ShowItemCell binds to by name. Renaming any of them leaves the matching label empty
        /// without an error.
        /// </summary>
        public string PicFullName { get; set; }
        public string BillNo { get; set; }
        public string ProdName { get; set; }
        public string VendorName { get; set; }
        public string Quantity { get; set; }
        public string Money { get; set; }
        public string OrderTimeOriginal { get; set; }
        public string OrderTime { get; set; }
        public string FinT { get; set; }
        public string FromRowId { get; set; }
        public string ProdSummary { get; set; }
        public string PsnLimit { get; set; }
        public string Summary { get; set; }
        public string Price { get; set; }
    }

    /// <summary>
    /// 页面菜单用
    /// </summary>
    public class MenuItem2
    {
        /// <summary>
        /// Simple picture, title and tag triple. Tag is plain text that is not validated here.
        /// </summary>
        public MenuItem2(string sPic, string sTitle,string sTag)
        {
            Pic = sPic;
            Title = sTitle;
            Tag = sTag;
        }

        public string Pic { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// If this tag is handed to TabPage, only the exact strings BuyPage, ListPage and HistPage
        /// select a tab there.
        /// </summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// 订单
    /// </summary>
    public class OrderItem
    {
        /// <summary>
        /// Five positional strings. Quantity stays text, and RowId and RowCode are stored as two
        /// separate values.
        /// </summary>
        public OrderItem(string sTag,string sRowId,string sQuantity,string sOrderSummary,string sRowCode)
        {
            Tag = sTag;
            RowId = sRowId;
            Quantity = sQuantity;
            OrderSummary = sOrderSummary;
            RowCode = sRowCode;
        }
        public string Tag { get; set; }
        public string RowId { get; set; }
        public string Quantity { get; set; }
        public string OrderSummary { get; set; }
        public string RowCode { get; set; }
    }

    /// <summary>
    /// 评论记录
    /// </summary>
    public class CommentHistory
    {
        /// <summary>
        /// The value passed as sRowId is stored in ParentRowCode, the field name EipVendorComment
        /// also uses, so ParentRowCode reports whatever was given in that position.
        /// </summary>
        public CommentHistory(string sVendorId, string sRowId,string sProdName,string sPersonId,string sPersonName,string sComment,string sScore)
        {
            VendorId = sVendorId;
            ParentRowCode = sRowId;
            ProdName = sProdName ;
            PersonId = sPersonId;
            PersonName = sPersonName;
            Comment = sComment;
            Score = sScore;
        }
        public string VendorId { get; set; }
        public string ParentRowCode { get; set; }
        public string ProdName { get; set; }
        public string PersonId { get; set; }
        public string PersonName { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Score is text, as on EipVendorComment, so it can be copied between the two without
        /// conversion.
        /// </summary>
        public string Score { get; set; }
    }

    /// <summary>
    /// 供应商评论
    /// </summary>
    public class EipVendorComment
    {
        /// <summary>
        /// Carries ParentRowCode alongside its own RowCode and RowNo. CommentHistory keeps only
        /// ParentRowCode of these three.
        /// </summary>
        public string VendorId { get; set; }
        public string ParentRowCode { get; set; }
        public string RowCode { get; set; }
        public string RowNo { get; set; }
        public string ProdName { get; set; }
        /// <summary>
        /// FromBillNo holds a bill number, the value the order records store as BillNo.
        /// </summary>
        public string FromBillNo { get; set; }
        public string HrmOrgId { get; set; }
        public string PersonId { get; set; }
        public string PersonName { get; set; }
        public string Score { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// TabPage用
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// Empty constructor. Every property starts at its default (null) until set, usually
        /// through an object initializer.
        /// </summary>
        public MenuItem()
        {
        }
        public string MenuTitle { get; set; }
        public Xamarin.Forms.FileImageSource MenuIcon { get; set; }
        /// <summary>
        /// MenuPage and MenuPageNoTab are factories. No page exists until the delegate is invoked,
        /// and each call runs the delegate again, so () =&gt; new TabPage(tag) builds a fresh page
        /// every time. MenuPage yields a tabbed page, MenuPageNoTab a single ContentPage.
        /// </summary>
        public Func<Xamarin.Forms.TabbedPage> MenuPage { get; set; }
        public Func<Xamarin.Forms.ContentPage> MenuPageNoTab { get; set; }
        /// <summary>
        /// MenuTag is free text, like MenuItem2.Tag, and nothing here checks it.
        /// </summary>
        public string MenuTag { get; set; }
    }
}
