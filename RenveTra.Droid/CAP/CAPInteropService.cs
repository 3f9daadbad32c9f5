//------------------------------------------------------------------------------
// Web reference proxy of the back office's CAPInteropService.asmx (SOAP 1.1, document/literal).
// Only the operations that GetWebServiceData calls are kept.
//------------------------------------------------------------------------------
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace RenveTra.Droid.CAP
{
    [WebServiceBinding(Name = "CAPInteropServiceSoap", Namespace = "http://tempuri.org/")]
    [XmlInclude(typeof(object[]))]
    [DesignerCategory("code")]
    public partial class CAPInteropService : SoapHttpClientProtocol
    {
        /// <summary>
        /// The address defaults to localhost, so a caller must set Url before any call to reach
        /// another server.
        /// </summary>
        public CAPInteropService()
        {
            this.Url = "http://localhost/WebService/CAPInteropService.asmx";
        }

        /// <summary>
        /// With wrapped literal style the request body is one ValidateUser element in the
        /// tempuri.org namespace, holding the parameters as child elements; the password bytes
        /// travel as base64 text.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/ValidateUser", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool ValidateUser(string DBName, string Lang, string UserId, [XmlElement(DataType = "base64Binary")] byte[] Password, out string message)
        {
            // Invoke returns the reply's values in order, the return value first and then each out
            // parameter, so results[0] is the bool and results[1] the message.
            object[] results = this.Invoke("ValidateUser", new object[] { DBName, Lang, UserId, Password });
            message = (string)results[1];
            return (bool)results[0];
        }

        [SoapDocumentMethod("http://tempuri.org/ChangePassword", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int ChangePassword(string DBName, string Lang, string UserId, [XmlElement(DataType = "base64Binary")] byte[] OldPassword, [XmlElement(DataType = "base64Binary")] byte[] NewPassword, int iTimeOut, out string message)
        {
            // iTimeOut travels only as a parameter of the request; it does not change this
            // client's own Timeout.
            object[] results = this.Invoke("ChangePassword", new object[] { DBName, Lang, UserId, OldPassword, NewPassword, iTimeOut });
            message = (string)results[1];
            return (int)results[0];
        }

        /// <summary>
        /// The XmlInclude of object[] on the class lets arrays pass where object is declared, as in
        /// the elements of Params or in this method's result.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/ExecuteProc", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public object ExecuteProc(string DBName, string Lang, string UserId, [XmlElement(DataType = "base64Binary")] byte[] Password, string ProgID, string FuncName, object[] Params, bool bUco, int iTimeOut)
        {
            object[] results = this.Invoke("ExecuteProc", new object[] { DBName, Lang, UserId, Password, ProgID, FuncName, Params, bUco, iTimeOut });
            // ExecuteProc has no out parameters, so the reply carries only the return value, typed
            // by what the serializer reads from the response.
            return results[0];
        }
    }
}
