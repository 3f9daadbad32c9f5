/*
 * Implements FuncInterface on Android, and the assembly attribute registers it with the
 * Xamarin.Forms DependencyService. Each network method builds a new CAPInteropService proxy,
 * points it at the login item's Url plus the fixed asmx path, encodes the password as UTF-8 bytes,
 * maps the UI culture to a Lang code, makes one SOAP call and disposes the proxy in finally. The
 * wbsLoginItem passed in supplies server, database, account and password, and each call overwrites
 * its Lang. Most network failures come back as return values rather than exceptions: error
 * strings, fallback arrays or zero, usually after a SaveLog call to the server. GetParaLogin must
 * run before WriteParaLogin, because it sets the static file path that writing uses.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Threading;
using RenveTra.Droid.CAP;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(RenveTra.Droid.GetWebServiceData))]

namespace RenveTra.Droid
{
	public class GetWebServiceData : FuncInterface
    {

		/// <summary>
		/// Path of the XML settings file. GetParaLogin sets it and WriteParaLogin reads it. It is
		/// static, so all instances share it.
		/// </summary>
		static string storeLocation;
        /// <summary>
        /// Last login item loaded by GetParaLogin. It is static and shared across instances.
        /// </summary>
        static wbsLoginItem xPara;


        public GetWebServiceData()
        {

        }


        /// <summary>
        /// Returns an object[] of three items. [0] is the ValidateUser result. [1] is true only
        /// when the call finished without an exception. [2] holds the server message, or the full
        /// exception text on failure, and stays empty when the server sends no message.
        /// </summary>
        public object LoginFlag(wbsLoginItem oLogin)
        {
            object[] Flag = { false, false, "" };

            // A new proxy is made for each call and nothing is reused, so finally can dispose it
            // even when ValidateUser throws.
            CAPInteropService webservice = new CAPInteropService();
            try
            {
                webservice.Url = oLogin.Url + "/WebService/CAPInteropService.asmx";

                byte[] WEB_B_PW = Encoding.UTF8.GetBytes("");
                // Null and empty passwords both become an empty byte array, so ValidateUser never
                // receives null.
                if (oLogin.Password != "" && oLogin.Password != null) WEB_B_PW = Encoding.UTF8.GetBytes(oLogin.Password);

                // Maps the UI culture to the server's Lang code and stores it on oLogin, which
                // changes the caller's object: zh-TW gives zh-CHT, zh-CN gives zh-CHS, and
                // anything else, such as en-US, falls back to zh-CHT.
                string culture = Thread.CurrentThread.CurrentUICulture.ToString();
                switch (culture)
                {
                    case "zh-TW":
                        oLogin.Lang = "zh-CHT";
                        break;
                    case "zh-CN":
                        oLogin.Lang = "zh-CHS";
                        break;
                    default:
                        oLogin.Lang = "zh-CHT";
                        break;
                }

                string message = "";
                Flag[0] = webservice.ValidateUser(oLogin.DBName, oLogin.Lang, oLogin.Account, WEB_B_PW, out message);
                // This is set only after ValidateUser returns. A rejected login gives [0] false
                // and [1] true, while a failed call gives [1] false.
                Flag[1] = true;

                if (message != "" && message != null)
                {
                    Flag[2] = message;
                }
            }
            catch (Exception ex)
            {
                Flag[0] = false;
                Flag[1] = false;
                Flag[2] = ex.ToString();
            }
            finally
            {
                webservice.Dispose();
            }

            return Flag;
        }



        /// <summary>
        /// Runs sFunc of the fixed EIPGroupBuySetOut program and returns its result as a string.
        /// iReCount counts earlier attempts. Any exception causes a recursive retry until iReCount
        /// reaches 3, so a first call with 0 makes up to four attempts (counts 0, 1, 2, 3). The
        /// last failure returns " Error! " plus the message and is logged once.
        /// </summary>
        public string GetXmlData(wbsLoginItem owbsLoginItem, string sFunc, object[] wParams, bool bUco, int iReCount)
        {
            string sRtnInfo = "";

            CAPInteropService webservice = new CAPInteropService();

            try
            {
                webservice.Url = owbsLoginItem.Url + "/WebService/CAPInteropService.asmx";
                byte[] WEB_B_PW = Encoding.UTF8.GetBytes(owbsLoginItem.Password ?? "");         //WEBSERVICE 密碼   '20130321
                string culture = Thread.CurrentThread.CurrentUICulture.ToString();
                switch (culture)
                {
                    case "zh-TW":
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                    case "zh-CN":
                        owbsLoginItem.Lang = "zh-CHS";
                        break;
                    default:
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                }
                // Convert.ToString turns a null result into an empty string, so an empty return is
                // not an error marker.
                sRtnInfo = Convert.ToString(webservice.ExecuteProc(owbsLoginItem.DBName, owbsLoginItem.Lang, owbsLoginItem.Account, WEB_B_PW, "EIPGroupBuySetOut", sFunc, wParams, bUco, 0));
            }
            catch (Exception ex)
            {
                //如果是連線逾時，或本地端連線被臨時關閉..這些可以call function 重新再做 
                if (iReCount < 3)
                {
                    iReCount = iReCount + 1;
                    // Each retry builds and disposes its own proxy, and this proxy is disposed
                    // only after the nested calls return.
                    sRtnInfo = GetXmlData(owbsLoginItem, sFunc, wParams, bUco, iReCount);
                }
                else
                {
                    sRtnInfo = " Error! " + ex.Message;
                    SaveLog(owbsLoginItem, ex.Message);
                }
            }
            finally
            {
                webservice.Dispose();
            }
            return sRtnInfo;
        }

        /// <summary>
        /// Works like GetXmlData, but the caller supplies the program id, there is no retry, and
        /// the raw ExecuteProc result is returned. On failure the result is an " Error! " string
        /// instead, so callers must check its type.
        /// </summary>
        public object GetXmlData2(wbsLoginItem owbsLoginItem, string sFunc, object[] wParams, bool bUco, string sProgID)
        {
            object sRtnInfo = new object();

            CAPInteropService webservice = new CAPInteropService();

            try
            {
                webservice.Url = owbsLoginItem.Url + "/WebService/CAPInteropService.asmx";
                byte[] WEB_B_PW = Encoding.UTF8.GetBytes(owbsLoginItem.Password ?? "");         //WEBSERVICE 密碼   '20130321
                string culture = Thread.CurrentThread.CurrentUICulture.ToString();
                switch (culture)
                {
                    case "zh-TW":
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                    case "zh-CN":
                        owbsLoginItem.Lang = "zh-CHS";
                        break;
                    default:
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                }
                sRtnInfo = webservice.ExecuteProc(owbsLoginItem.DBName, owbsLoginItem.Lang, owbsLoginItem.Account, WEB_B_PW, sProgID, sFunc, wParams, bUco, 0);
                // The finally block still disposes the proxy before this value reaches the caller.
                return sRtnInfo;
            }
            catch (Exception ex)
            {
                sRtnInfo = " Error! " + ex.Message;
                SaveLog(owbsLoginItem, ex.Message);
                return sRtnInfo;
            }
            finally
            {
                webservice.Dispose();
            }

            
            
        }


        /// <summary>
        /// Here sFunc is sent as the program id and sMethodName as the function name. Any failure,
        /// including a result that cannot convert to int, yields 0 without logging, so 0 cannot
        /// tell a server answer of zero from an error.
        /// </summary>
        public int UpdateDeviceToken(wbsLoginItem owbsLoginItem, string sFunc, string sMethodName, object[] wParams, bool bUco)
        {
            int iRtnInfo=0;

            CAPInteropService webservice = new CAPInteropService();
            try
            {
                webservice.Url = owbsLoginItem.Url + "/WebService/CAPInteropService.asmx";
                byte[] WEB_B_PW = Encoding.UTF8.GetBytes(owbsLoginItem.Password ?? "");         //WEBSERVICE 密碼   
                string culture = Thread.CurrentThread.CurrentUICulture.ToString();
                switch (culture)
                {
                    case "zh-TW":
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                    case "zh-CN":
                        owbsLoginItem.Lang = "zh-CHS";
                        break;
                    default:
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                }
                iRtnInfo = Convert.ToInt32(webservice.ExecuteProc(owbsLoginItem.DBName, owbsLoginItem.Lang, owbsLoginItem.Account, WEB_B_PW, sFunc, sMethodName, wParams, bUco, 0));
            }
            catch (Exception)
            {
                iRtnInfo = 0;
            }
            finally
            {
                webservice.Dispose();
            }


            return iRtnInfo;
        }


        /// <summary>
        /// Loads saved login settings from an XML file in the Personal folder and caches both the
        /// path and the item in the static fields. If the file does not exist, it returns a new
        /// item with PassKeep set to true. The method runs synchronously despite its Task return
        /// type, and deserialization errors are not caught here.
        /// </summary>
        public async Task<wbsLoginItem> GetParaLogin(String sFileName)
        {
            storeLocation = DatabaseFilePath(sFileName);
            xPara = new wbsLoginItem();
            if (File.Exists(storeLocation))
            {
                var lSerializer = new XmlSerializer(typeof(wbsLoginItem));
                using (var fileStream = new FileStream(storeLocation, FileMode.Open))
                {
                    xPara = lSerializer.Deserialize(fileStream) as wbsLoginItem;
                }
            }
            else
            {
                xPara.PassKeep = true;
            }

            return xPara;
        }


        /// <summary>
        /// Writes wPara to the path remembered by the latest GetParaLogin call and replaces the
        /// file's contents. It must follow GetParaLogin, since storeLocation is otherwise unset.
        /// </summary>
        public async Task WriteParaLogin(wbsLoginItem wPara)
        {
            var lSerializer = new XmlSerializer(typeof(wbsLoginItem));
            using (var writer = new StreamWriter(storeLocation))
            {
                lSerializer.Serialize(writer, wPara);
            }
        }

        public string DatabaseFilePath(string sFileName)
        {
            // Joins the Personal special folder with sFileName, so "login.xml" becomes that
            // folder's path plus /login.xml.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), sFileName);
        }


        /// <summary>
        /// Returns the same culture name that the web methods switch on, for example zh-TW.
        /// </summary>
        public string GetCurrentCultureInfo()
        {
            return Thread.CurrentThread.CurrentUICulture.ToString();
        }


        /// <summary>
        /// Calls sFunc on the EipAppInfo program and returns its raw result. On any failure it logs
        /// the message and returns a fixed five-item array (a code string, an empty string, two
        /// false flags and an empty string) instead of throwing.
        /// </summary>
        public object CheckAppVersion(wbsLoginItem owbsLoginItem, string sFunc, object[] wParams, bool bUco)
        {
            object sRtnInfo = new object();

            CAPInteropService webservice = new CAPInteropService();

            try
            {
                webservice.Url = owbsLoginItem.Url + "/WebService/CAPInteropService.asmx";
                byte[] WEB_B_PW = Encoding.UTF8.GetBytes(owbsLoginItem.Password ?? "");         //WEBSERVICE 密碼   '20130321
                string culture = Thread.CurrentThread.CurrentUICulture.ToString();
                switch (culture)
                {
                    case "zh-TW":
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                    case "zh-CN":
                        owbsLoginItem.Lang = "zh-CHS";
                        break;
                    default:
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                }
                sRtnInfo = webservice.ExecuteProc(owbsLoginItem.DBName, owbsLoginItem.Lang, owbsLoginItem.Account, WEB_B_PW, "EipAppInfo", sFunc, wParams, bUco, 0);
                return sRtnInfo;
            }
            catch (Exception ex)
            {
                SaveLog(owbsLoginItem, ex.Message);
                sRtnInfo = new object[] { "TB00000000", "", false, false, "" };
                return sRtnInfo;
            }
            finally
            {
                webservice.Dispose();
            }

            
            
        }


        /// <summary>
        /// Sends sLog tagged "RenveTra" to EipAppInfo.SaveLog. All errors are swallowed, because
        /// this is called from catch blocks and must never throw out of them.
        /// </summary>
        public void SaveLog(wbsLoginItem owbsLoginItem, string sLog)
        {

            // When this runs from another method's catch block, the server at the same Url may
            // already be unreachable, and that failure ends in the empty catch below.
            CAPInteropService webservice = new CAPInteropService();
            try
            {
                webservice.Url = owbsLoginItem.Url + "/WebService/CAPInteropService.asmx";
                byte[] WEB_B_PW = Encoding.UTF8.GetBytes(owbsLoginItem.Password ?? "");         //WEBSERVICE 密碼   '20130321
                string culture = Thread.CurrentThread.CurrentUICulture.ToString();
                switch (culture)
                {
                    case "zh-TW":
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                    case "zh-CN":
                        owbsLoginItem.Lang = "zh-CHS";
                        break;
                    default:
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                }

                object[] IParams = new object[2] { "RenveTra", sLog };
                // The result of ExecuteProc is ignored, because only delivery of the log matters.
                webservice.ExecuteProc(owbsLoginItem.DBName, owbsLoginItem.Lang, owbsLoginItem.Account, WEB_B_PW, "EipAppInfo", "SaveLog", IParams, false, 0);

            }
            catch (Exception)
            {

            }
            finally
            {
                webservice.Dispose();
            }

            
        }

        /// <summary>
        /// Sends the old and new passwords from wParams[0] and wParams[1] to the server's
        /// ChangePassword as UTF-8 bytes. Returns object[] {result, message}: the result starts at
        /// 0, and the message is the first line of the server message or, on failure, the full
        /// exception text. B_PW, the login password, is used only for the error-logging call.
        /// </summary>
        public object ChangePassword(wbsLoginItem oLogin, object[] wParams)
        {
            object[] Ret = new object[] { 0, "" };

            CAPInteropService webservice = new CAPInteropService();
            webservice.Url = oLogin.Url + "/WebService/CAPInteropService.asmx";

            byte[] B_PW = Encoding.UTF8.GetBytes("");
            if (oLogin.Password != "" && oLogin.Password != null) B_PW = Encoding.UTF8.GetBytes(oLogin.Password);

            try
            {
                string sPass = Convert.ToString(wParams[0]);
                string sNPass = Convert.ToString(wParams[1]);
                byte[] B_PASS = Encoding.UTF8.GetBytes("");
                // Null or empty old and new passwords become empty byte arrays rather than null.
                if (sPass != "" && sPass != null) B_PASS = Encoding.UTF8.GetBytes(sPass);
                byte[] B_NPASS = Encoding.UTF8.GetBytes("");
                if (sNPass != "" && sNPass != null) B_NPASS = Encoding.UTF8.GetBytes(sNPass);

                string culture = Thread.CurrentThread.CurrentUICulture.ToString();
                switch (culture)
                {
                    case "zh-TW":
                        oLogin.Lang = "zh-CHT";
                        break;
                    case "zh-CN":
                        oLogin.Lang = "zh-CHS";
                        break;
                    default:
                        oLogin.Lang = "zh-CHT";
                        break;
                }

                string message = "";
                Ret[0] = webservice.ChangePassword(oLogin.DBName, oLogin.Lang, oLogin.Account, B_PASS, B_NPASS, 0, out message);

                if (message != "" && message != null)
                {
                    // Split treats each character of Environment.NewLine as a separator and only
                    // the first piece is kept. For example, "Password too short\nDetail" returns
                    // "Password too short".
                    string[] messageArr = message.Split(Environment.NewLine.ToCharArray());
                    Ret[1] = messageArr[0];
                }
            }
            catch (Exception ex)
            {
                // Logging goes through the same proxy rather than SaveLog, and any error from it
                // is discarded so the original exception still decides the result.
                try
                {
                    // The log tag is ErrorLOG followed by the local time in yyyyMMddHHmmss form,
                    // and the text is the method name, a newline and the full exception.
                    object[] params1 = new object[2] { "ErrorLOG" + DateTime.Now.ToString("yyyyMMddHHmmss"), "ChangePassword" + "\n" + ex.ToString() };
                    webservice.ExecuteProc(oLogin.DBName, oLogin.Lang, oLogin.Account, B_PW, "EipAppInfo", "SaveLog", params1, false, 0);
                }
                catch { }
                Ret[0] = 0;
                Ret[1] = ex.ToString();
            }
            finally
            {
                webservice.Dispose();
            }

            return Ret;
        }

        /// <summary>
        /// Asks EIPGroupBuySetOut.GetComment for one order's comment, sending the bill number,
        /// FromRowId as int and the original order time. The result starts as a two-item array of
        /// nulls and is returned unchanged if anything fails, for example a non-numeric FromRowId
        /// or a result that is not an object[]. The error is logged.
        /// </summary>
        public object[] GetComment(wbsLoginItem owbsLoginItem, PsnOrderHistoryItem psnOrderHistoryItem)
        {
            object[] sRtnInfo = new object[2];

            CAPInteropService webservice = new CAPInteropService();

            try
            {
                webservice.Url = owbsLoginItem.Url + "/WebService/CAPInteropService.asmx";
                byte[] WEB_B_PW = Encoding.UTF8.GetBytes(owbsLoginItem.Password ?? "");         //WEBSERVICE 密碼   '20130321

                string culture = Thread.CurrentThread.CurrentUICulture.ToString();
                switch (culture)
                {
                    case "zh-TW":
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                    case "zh-CN":
                        owbsLoginItem.Lang = "zh-CHS";
                        break;
                    default:
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                }

                object[] IParams = new object[3] { psnOrderHistoryItem.BillNo, Convert.ToInt32(psnOrderHistoryItem.FromRowId), psnOrderHistoryItem.OrderTimeOriginal };

                sRtnInfo = (object[])webservice.ExecuteProc(owbsLoginItem.DBName, owbsLoginItem.Lang, owbsLoginItem.Account, WEB_B_PW, "EIPGroupBuySetOut", "GetComment", IParams, true, 0);
            }
            catch (Exception ex)
            {
                SaveLog(owbsLoginItem, ex.Message);
            }
            finally
            {
                webservice.Dispose();
            }

            return sRtnInfo;
        }



        /// <summary>
        /// Sends a score and comment to EIPGroupBuySetOut.UpdComment. Failures are logged and not
        /// reported to the caller.
        /// </summary>
        public void UpdComment(wbsLoginItem owbsLoginItem, PsnOrderHistoryItem psnOrderHistoryItem, string vendorId, string prodName, int fromRowCode, string billNo, string personId, string orderTime, int score, string comment)
        {

            CAPInteropService webservice = new CAPInteropService();
            try
            {
                webservice.Url = owbsLoginItem.Url + "/WebService/CAPInteropService.asmx";
                byte[] WEB_B_PW = Encoding.UTF8.GetBytes(owbsLoginItem.Password ?? "");         //WEBSERVICE 密碼   '20130321
                string culture = Thread.CurrentThread.CurrentUICulture.ToString();
                switch (culture)
                {
                    case "zh-TW":
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                    case "zh-CN":
                        owbsLoginItem.Lang = "zh-CHS";
                        break;
                    default:
                        owbsLoginItem.Lang = "zh-CHT";
                        break;
                }
                // The server receives the values in this order, with score and comment placed
                // before orderTime, which differs from this method's parameter order.
                object[] IParams = new object[8] { vendorId, prodName, fromRowCode, billNo, personId, score, comment, orderTime };

                webservice.ExecuteProc(owbsLoginItem.DBName, owbsLoginItem.Lang, owbsLoginItem.Account, WEB_B_PW, "EIPGroupBuySetOut", "UpdComment", IParams, false, 0);
            }
            catch (Exception ex)
            {
                SaveLog(owbsLoginItem, ex.Message);
            }
            finally
            {
                webservice.Dispose();
            }



        }
    }
}
