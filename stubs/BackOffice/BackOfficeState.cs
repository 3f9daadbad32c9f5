// The back-office stand-in's data and rules (see SoapServer.cs): accounts, group-buy offers and
// their product rows, order lines, comments, device tokens and the log, held in memory and
// loaded at start from BackOfficeData.xml, where times are hours relative to the start. Times
// are UTC text yyyyMMddHHmmss. Replies are DataSet-like XML, computed from this state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace BackOffice
{
    public class BackOfficeState
    {
        const int DbVersion = 830;
        readonly XElement data;
        readonly int serverVersion;
        readonly object gate = new object();
        int nextCommentCode = 1;

        /// <summary>What SaveLog received, one line each.</summary>
        public readonly List<string> Log = new List<string>();

        public string DBName { get { return (string)data.Attribute("DBName"); } }

        BackOfficeState(XElement data, DateTime start, int serverVersion)
        {
            this.data = data;
            this.serverVersion = serverVersion;
            foreach (var offer in data.Elements("Offer"))
            {
                offer.SetAttributeValue("StaT", Stamp(start.AddHours((double)offer.Attribute("Start"))));
                offer.SetAttributeValue("FinT", Stamp(start.AddHours((double)offer.Attribute("Finish"))));
            }
            foreach (var line in data.Elements("Order").Concat(data.Elements("Comment")))
                line.SetAttributeValue("OrderTime", Stamp(start.AddHours(-(double)line.Attribute("HoursAgo"))));
            foreach (var comment in data.Elements("Comment"))
                comment.SetAttributeValue("Code", nextCommentCode++);
        }

        public static BackOfficeState Load(string file, DateTime start, int serverVersion)
        {
            return new BackOfficeState(XElement.Load(file), start, serverVersion);
        }

        static string Stamp(DateTime time)
        {
            return time.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        static string Now { get { return Stamp(DateTime.UtcNow); } }

        static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static decimal Number(XElement element, string name)
        {
            return decimal.Parse((string)element.Attribute(name) ?? "0", CultureInfo.InvariantCulture);
        }

        XElement User(string id)
        {
            return data.Elements("User").FirstOrDefault(u => (string)u.Attribute("Id") == id);
        }

        XElement Offer(string billNo)
        {
            return data.Elements("Offer").FirstOrDefault(o => (string)o.Attribute("BillNo") == billNo);
        }

        static bool IsOpen(XElement offer)
        {
            string now = Now;
            return offer != null && string.CompareOrdinal((string)offer.Attribute("StaT"), now) <= 0 && string.CompareOrdinal((string)offer.Attribute("FinT"), now) >= 0;
        }

        IEnumerable<XElement> Orders(string billNo)
        {
            return data.Elements("Order").Where(o => (string)o.Attribute("BillNo") == billNo);
        }

        static XElement Row(string tag, params object[] namesAndValues)
        {
            var row = new XElement(tag);
            for (int i = 0; i < namesAndValues.Length; i += 2)
                row.Add(new XElement((string)namesAndValues[i], Text(namesAndValues[i + 1])));
            return row;
        }

        static string DataSet(IEnumerable<XElement> rows)
        {
            return new XElement("NewDataSet", rows).ToString(SaveOptions.DisableFormatting);
        }

        XElement SignedIn(string dbName, string userId, string password)
        {
            var user = User(userId);
            if (dbName != DBName || user == null || (string)user.Attribute("Password") != password)
                return null;
            return user;
        }

        public bool ValidateUser(string dbName, string userId, string password, out string message)
        {
            lock (gate)
            {
                var user = SignedIn(dbName, userId, password);
                string state = (string)user?.Attribute("State");
                message = user == null ? "Login failed: wrong DB name, account or password."
                    : state == "PasswordRemindChange" ? "PasswordRemindChangeException: the password of " + userId + " has expired and must be changed."
                    : state == "InitialPassword" ? "InitialPasswordException: " + userId + " still has the initial password and must change it."
                    : "";
                return message == "";
            }
        }

        public int ChangePassword(string dbName, string userId, string oldPassword, string newPassword, out string message)
        {
            lock (gate)
            {
                var user = SignedIn(dbName, userId, oldPassword);
                message = user == null ? "The old password is wrong." : newPassword == "" ? "The new password must not be empty." : "";
                if (message != "")
                    return 0;
                user.SetAttributeValue("Password", newPassword);
                user.SetAttributeValue("State", "");
                return 1;
            }
        }

        /// <summary>The tokens registered for the user, in the order they came.</summary>
        public string[] DeviceTokens(string userId)
        {
            lock (gate)
                return User(userId).Elements("Token").Select(t => t.Value).ToArray();
        }

        public object ExecuteProc(string dbName, string userId, string password, string progId, string funcName, object[] p)
        {
            lock (gate)
            {
                var user = SignedIn(dbName, userId, password);
                if (user == null)
                    throw new UnauthorizedAccessException("Login failed: wrong DB name, account or password.");
                switch (progId + "." + funcName)
                {
                    case "EipAppInfo.CheckAppVersion": return CheckAppVersion(user, Text(p[0]));
                    case "EipAppInfo.SaveLog":
                        Log.Add(userId + " " + p[0] + ": " + p[1]);
                        Console.WriteLine("[log] " + Log[Log.Count - 1]);
                        return 1;
                    case "EipAppInfo.UpdateDeviceToken": return UpdateDeviceToken(user, Text(p[1]), (bool)p[2]);
                    case "EIPGroupBuySetOut.GetCanOrderAppEx": return DataSet(data.Elements("Offer").Where(IsOpen).Select(o => CanOrderRow(user, o)));
                    case "EIPGroupBuySetOut.ReFreshTime": return ReFreshTime(Text(p[0]));
                    case "EIPGroupBuySetOut.GetDataTableAppEx": return GetDataTable(user, Text(p[1]));
                    case "EIPGroupBuySetOut.SQLOrderApp": return SQLOrder(user, Text(p[1]));
                    case "EIPGroupBuySetOut.GetOrderRecordAppEx": return GetOrderRecord(user, Text(p[0]), Text(p[1]), Convert.ToInt32(p[2]), Convert.ToInt32(p[3]));
                    case "EIPGroupBuySetOut.CancelOneBookApp": return CancelOneBook(user, Text(p[0]), Text(p[1]), Text(p[2]));
                    case "EIPGroupBuySetOut.GetComment": return GetComment(user, Text(p[0]), Text(p[1]), Text(p[2]));
                    case "EIPGroupBuySetOut.UpdComment": return UpdComment(user, Text(p[0]), Text(p[1]), Text(p[2]), Text(p[3]), Text(p[4]), Convert.ToInt32(p[5]), Text(p[6]), Text(p[7]));
                    case "EIPGroupBuySetOut.GetCommentXml": return GetCommentXml(Text(p[0]), Text(p[1]), Convert.ToInt32(p[2]));
                    case "EipVendor.DelVendorComment": return Comments(Text(p[0]), Text(p[1]), Text(p[2]), Text(p[3]), Text(p[4])).ToList().Count(c => { c.Remove(); return true; });
                    default: throw new InvalidOperationException("Unknown function " + progId + "." + funcName);
                }
            }
        }

        object[] CheckAppVersion(XElement user, string company)
        {
            if (company != (string)data.Attribute("Company"))
                throw new InvalidOperationException("Unknown company " + company);
            bool compatible = serverVersion >= 20170116;
            bool enabled = (bool)user.Attribute("Enabled");
            string message = !compatible ? "Server version " + serverVersion + " is too old for this app."
                : !enabled ? "The account " + (string)user.Attribute("Id") + " is not enabled." : "";
            return new object[] { "TB" + serverVersion, DbVersion, compatible, enabled, message };
        }

        int UpdateDeviceToken(XElement user, string token, bool register)
        {
            user.Elements("Token").Where(t => t.Value == token).Remove();
            if (register)
                user.Add(new XElement("Token", token));
            return 1;
        }

        /// <summary>Days, hours and minutes left until FinT.</summary>
        static object[] TimeLeft(string finT)
        {
            var left = DateTime.ParseExact(finT, "yyyyMMddHHmmss", CultureInfo.InvariantCulture) - DateTime.ParseExact(Now, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            return new object[] { "DD", left.Days, "HH", left.Hours, "MM", left.Minutes };
        }

        XElement CanOrderRow(XElement user, XElement offer)
        {
            string billNo = (string)offer.Attribute("BillNo");
            var orders = Orders(billNo).ToList();
            var fields = new List<object>();
            foreach (var name in new[] { "BillNo", "GroupBuyName", "PatternName", "OrgPersonName", "StaT", "FinT", "WebSite", "VendorRemark", "Dir", "PicFullName", "IsHot", "VendorId", "VendorName" })
                fields.AddRange(new object[] { name, (string)offer.Attribute(name) ?? "" });
            fields.AddRange(new object[] {
                "PsnSum", orders.Where(o => (string)o.Attribute("PersonId") == (string)user.Attribute("Id")).Sum(o => Number(o, "Quantity")),
                "TotalPsn", orders.Select(o => (string)o.Attribute("PersonId")).Distinct().Count(),
                "TotalQty", orders.Sum(o => Number(o, "Quantity")) });
            fields.AddRange(TimeLeft((string)offer.Attribute("FinT")));
            return Row("CanOrderList", fields.ToArray());
        }

        static string ReFreshTime(string lastReply)
        {
            var reply = XElement.Parse(lastReply);
            foreach (var row in reply.Elements("CanOrderList").ToList())
            {
                string finT = (string)row.Element("FinT");
                if (string.CompareOrdinal(finT, Now) < 0)
                {
                    row.Remove();
                    continue;
                }
                object[] left = TimeLeft(finT);
                for (int i = 0; i < left.Length; i += 2)
                    row.SetElementValue((string)left[i], Text(left[i + 1]));
            }
            return reply.ToString(SaveOptions.DisableFormatting);
        }

        decimal MeanScore(string rowCode)
        {
            var scores = data.Elements("Comment").Where(c => (string)c.Attribute("RowCode") == rowCode && Number(c, "Score") > 0).Select(c => Number(c, "Score")).ToList();
            return scores.Count == 0 ? 0 : Math.Round(scores.Average(), 1);
        }

        string GetDataTable(XElement user, string billNo)
        {
            var offer = Offer(billNo);
            if (!IsOpen(offer))
                return DataSet(new XElement[0]);
            string userId = (string)user.Attribute("Id");
            var rows = new List<XElement> { Row("EipGroupBuySetOut", "BillNo", billNo, "GroupBuyName", (string)offer.Attribute("GroupBuyName"), "PatternName", (string)offer.Attribute("PatternName"),
                "VendorId", (string)offer.Attribute("VendorId"), "VendorName", (string)offer.Attribute("VendorName"), "StaT", (string)offer.Attribute("StaT"), "FinT", (string)offer.Attribute("FinT")) };
            foreach (var row in offer.Elements("Row"))
            {
                string rowId = (string)row.Attribute("RowId");
                var orders = Orders(billNo).Where(o => (string)o.Attribute("RowId") == rowId).ToList();
                var mine = orders.FirstOrDefault(o => (string)o.Attribute("PersonId") == userId);
                rows.Add(Row("EipGroupBuyDetail", "BillNo", billNo, "RowId", rowId, "RowNo", rowId, "RowCode", (string)row.Attribute("RowCode"), "FromRowId", rowId,
                    "VendorId", (string)offer.Attribute("VendorId"), "PersonId", userId, "ProdName", (string)row.Attribute("ProdName"), "Price", (string)row.Attribute("Price"),
                    "LimitQty", (string)row.Attribute("LimitQty"), "IsLimit", (string)row.Attribute("IsLimit"), "PsnLimit", (string)row.Attribute("PsnLimit"),
                    "Summary", (string)row.Attribute("Summary"), "PicFullName", (string)row.Attribute("PicFullName") ?? "", "Score", MeanScore((string)row.Attribute("RowCode")),
                    "QtySum", orders.Where(o => o != mine).Sum(o => Number(o, "Quantity")), "PsnSum", orders.Count,
                    "Quantity", mine == null ? 0 : Number(mine, "Quantity"), "OrderSummary", (string)mine?.Attribute("Summary") ?? ""));
            }
            return DataSet(rows);
        }

        /// <summary>Stores this user's quantity and note per row of one offer; "" when stored, else why not.</summary>
        string SQLOrder(XElement user, string xml)
        {
            var order = XElement.Parse(xml);
            string billNo = (string)order.Element("EipGroupBuySetOut")?.Element("BillNo");
            var offer = Offer(billNo);
            if (!IsOpen(offer))
                return "The group buy " + billNo + " is closed.";
            string userId = (string)user.Attribute("Id");
            var lines = new List<Tuple<XElement, decimal, string>>();
            foreach (var line in order.Elements("EipGroupBuyDetail"))
            {
                var row = offer.Elements("Row").First(r => (string)r.Attribute("RowId") == (string)line.Element("RowId"));
                decimal quantity = decimal.Parse((string)line.Element("Quantity") ?? "0", CultureInfo.InvariantCulture);
                decimal others = Orders(billNo).Where(o => (string)o.Attribute("RowId") == (string)row.Attribute("RowId") && (string)o.Attribute("PersonId") != userId).Sum(o => Number(o, "Quantity"));
                if ((bool)row.Attribute("IsLimit") && Number(row, "LimitQty") > 0 && others + quantity > Number(row, "LimitQty"))
                    return (string)row.Attribute("ProdName") + ": only " + (Number(row, "LimitQty") - others) + " left.";
                if ((bool)row.Attribute("IsLimit") && Number(row, "PsnLimit") > 0 && quantity > Number(row, "PsnLimit"))
                    return (string)row.Attribute("ProdName") + ": at most " + Number(row, "PsnLimit") + " a person.";
                lines.Add(Tuple.Create(row, quantity, (string)line.Element("OrderSummary") ?? ""));
            }
            foreach (var line in lines)
            {
                string rowId = (string)line.Item1.Attribute("RowId");
                var mine = Orders(billNo).FirstOrDefault(o => (string)o.Attribute("RowId") == rowId && (string)o.Attribute("PersonId") == userId);
                if (line.Item2 == 0)
                {
                    mine?.Remove();
                    continue;
                }
                if (mine == null)
                {
                    mine = new XElement("Order", new XAttribute("BillNo", billNo), new XAttribute("RowId", rowId), new XAttribute("PersonId", userId), new XAttribute("OrderTime", Now));
                    data.Add(mine);
                }
                mine.SetAttributeValue("Quantity", Text(line.Item2));
                mine.SetAttributeValue("Summary", line.Item3);
            }
            return "";
        }

        XElement HistoryRow(XElement user, XElement line)
        {
            var offer = Offer((string)line.Attribute("BillNo"));
            var row = offer.Elements("Row").First(r => (string)r.Attribute("RowId") == (string)line.Attribute("RowId"));
            return Row("PsnOrderHistory", "BillNo", (string)offer.Attribute("BillNo"), "VendorId", (string)offer.Attribute("VendorId"), "VendorName", (string)offer.Attribute("VendorName"),
                "PatternName", (string)offer.Attribute("PatternName"), "GroupBuyName", (string)offer.Attribute("GroupBuyName"), "StaT", (string)offer.Attribute("StaT"), "FinT", (string)offer.Attribute("FinT"),
                "OrderTime", (string)line.Attribute("OrderTime"), "FromRowId", (string)row.Attribute("RowId"), "FromRowCode", (string)row.Attribute("RowCode"), "ProdName", (string)row.Attribute("ProdName"),
                "Price", (string)row.Attribute("Price"), "PersonId", (string)user.Attribute("Id"), "PersonName", (string)user.Attribute("Name"), "Quantity", Number(line, "Quantity"),
                "Summary", (string)line.Attribute("Summary") ?? "", "Money", Number(row, "Price") * Number(line, "Quantity"), "ProdSummary", (string)row.Attribute("Summary"),
                "PicFullName", (string)row.Attribute("PicFullName") ?? "", "PsnLimit", (string)row.Attribute("PsnLimit"));
        }

        /// <summary>This user's order lines that pass the where text, sorted, rows rowStart.. rowStep at a time (0/0: all).</summary>
        string GetOrderRecord(XElement user, string where, string orderBy, int rowStart, int rowStep)
        {
            var rows = data.Elements("Order").Where(o => (string)o.Attribute("PersonId") == (string)user.Attribute("Id")).Select(o => HistoryRow(user, o));
            foreach (var term in Regex.Split(where.Trim(), @"\s+and\s+", RegexOptions.IgnoreCase).Where(t => t != ""))
            {
                var m = Regex.Match(term, @"^\s*(\w+)\s*(<=|>=|=)\s*'([^']*)'\s*$");
                if (!m.Success)
                    throw new ArgumentException("Cannot read the condition " + term);
                string field = m.Groups[1].Value, op = m.Groups[2].Value, value = m.Groups[3].Value;
                rows = rows.Where(r =>
                {
                    int c = string.CompareOrdinal((string)r.Element(field), value);
                    return op == "<=" ? c <= 0 : op == ">=" ? c >= 0 : c == 0;
                }).ToList();
            }
            string[] sort = orderBy.Trim().Split(' ');
            if (sort[0] != "")
            {
                Func<XElement, string> key = r => (string)r.Element(sort[0]);
                rows = sort.Length > 1 && sort[1].Equals("desc", StringComparison.OrdinalIgnoreCase) ? rows.OrderByDescending(key, StringComparer.Ordinal) : rows.OrderBy(key, StringComparer.Ordinal);
            }
            if (rowStart > 0 && rowStep > 0)
                rows = rows.Skip(rowStart - 1).Take(rowStep);
            return DataSet(rows);
        }

        string CancelOneBook(XElement user, string billNo, string rowCode, string orderTime)
        {
            var offer = Offer(billNo);
            var row = offer?.Elements("Row").FirstOrDefault(r => (string)r.Attribute("RowCode") == rowCode);
            var line = Orders(billNo).FirstOrDefault(o => row != null && (string)o.Attribute("RowId") == (string)row.Attribute("RowId")
                && (string)o.Attribute("PersonId") == (string)user.Attribute("Id") && (string)o.Attribute("OrderTime") == orderTime);
            if (line == null)
                return "No such order line.";
            if (!IsOpen(offer))
                return "The group buy " + billNo + " is closed.";
            line.Remove();
            return "1";
        }

        IEnumerable<XElement> Comments(string vendorId, string rowCode, string billNo, string personId, string orderTime)
        {
            return data.Elements("Comment").Where(c => (string)Offer((string)c.Attribute("BillNo"))?.Attribute("VendorId") == vendorId && (string)c.Attribute("RowCode") == rowCode
                && (string)c.Attribute("BillNo") == billNo && (string)c.Attribute("PersonId") == personId && (string)c.Attribute("OrderTime") == orderTime);
        }

        object[] GetComment(XElement user, string billNo, string rowCode, string orderTime)
        {
            var comment = data.Elements("Comment").FirstOrDefault(c => (string)c.Attribute("BillNo") == billNo && (string)c.Attribute("RowCode") == rowCode
                && (string)c.Attribute("PersonId") == (string)user.Attribute("Id") && (string)c.Attribute("OrderTime") == orderTime);
            return comment == null ? new object[] { 0, "" } : new object[] { (int)Number(comment, "Score"), (string)comment.Attribute("Comment") };
        }

        int UpdComment(XElement user, string vendorId, string prodName, string rowCode, string billNo, string personId, int score, string text, string orderTime)
        {
            if (personId != (string)user.Attribute("Id"))
                throw new UnauthorizedAccessException("Only " + personId + " may comment on this order.");
            var comment = Comments(vendorId, rowCode, billNo, personId, orderTime).FirstOrDefault();
            if (comment == null)
            {
                comment = new XElement("Comment", new XAttribute("Code", nextCommentCode++), new XAttribute("BillNo", billNo), new XAttribute("RowCode", rowCode),
                    new XAttribute("PersonId", personId), new XAttribute("PersonName", (string)user.Attribute("Name")), new XAttribute("OrderTime", orderTime));
                data.Add(comment);
            }
            comment.SetAttributeValue("Score", score);
            comment.SetAttributeValue("Comment", text);
            return 1;
        }

        string GetCommentXml(string vendorId, string rowCode, int offset)
        {
            return DataSet(data.Elements("Comment")
                .Where(c => (string)c.Attribute("RowCode") == rowCode && (string)Offer((string)c.Attribute("BillNo"))?.Attribute("VendorId") == vendorId)
                .OrderByDescending(c => (string)c.Attribute("OrderTime"), StringComparer.Ordinal)
                .Skip(offset).Take(10)
                .Select(c => Row("EipVendorComment", "VendorId", vendorId, "ParentRowCode", rowCode, "RowCode", (string)c.Attribute("Code"), "RowNo", (string)c.Attribute("Code"),
                    "FromBillNo", (string)c.Attribute("BillNo"), "PersonId", (string)c.Attribute("PersonId"), "PersonName", (string)c.Attribute("PersonName"),
                    "Score", (string)c.Attribute("Score"), "Comment", (string)c.Attribute("Comment"))));
        }
    }
}
