/*
 * Declares members an implementation must provide: most take a wbsLoginItem and give back untyped
 * object, string or int results, while GetParaLogin and WriteParaLogin run asynchronously and
 * return or accept a wbsLoginItem.
 */
using System.Threading.Tasks;

namespace RenveTra
{
    public interface FuncInterface
    {
        object LoginFlag(wbsLoginItem owbsLoginItem);
        /// <summary>
        /// bUco defaults to true and iReCount to 0, so callers may omit both.
        /// </summary>
        string GetXmlData(wbsLoginItem owbsLoginItem, string sFunc, object[] wParams, bool bUco = true, int iReCount = 0);
        object GetXmlData2(wbsLoginItem owbsLoginItem, string sFunc, object[] wParams, bool bUco, string sProgID);
        int UpdateDeviceToken(wbsLoginItem owbsLoginItem, string sFunc, string sMethodName, object[] wParams, bool bUco);
        Task<wbsLoginItem> GetParaLogin(string sFileName);
        Task WriteParaLogin(wbsLoginItem wPara);
        string GetCurrentCultureInfo();
        object CheckAppVersion(wbsLoginItem owbsLoginItem, string sFunc, object[] wParams, bool bUco);
        object ChangePassword(wbsLoginItem owbsLoginItem, object[] wParams);

        /// <summary>
        /// Results come back as an untyped object array, so callers must cast each element.
        /// </summary>
        object[] GetComment(wbsLoginItem owbsLoginItem, PsnOrderHistoryItem psnOrderHistoryItem);
        /// <summary>
        /// Returns nothing, so callers get no result from the update.
        /// </summary>
        void UpdComment(wbsLoginItem owbsLoginItem, PsnOrderHistoryItem psnOrderHistoryItem,
                        string vendorName, string prodName, int fromRowCode,
                        string billNo, string personId, string orderTime,
                        int score, string comment);
    }
}
