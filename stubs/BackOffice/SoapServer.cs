// Stand-in for the back office's web service CAPInteropService.asmx, which can't be had here:
// a small SOAP 1.1 server (document/literal, the namespace of the app's proxy) on 127.0.0.1 that
// answers ValidateUser, ChangePassword and ExecuteProc from the state in BackOfficeState.
// Start: BackOffice.exe PORT [SERVER_VERSION]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace BackOffice
{
    public class SoapServer
    {
        static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
        static readonly XNamespace xsd = "http://www.w3.org/2001/XMLSchema";
        static readonly XNamespace tns = "http://tempuri.org/";
        public const string Path = "/WebService/CAPInteropService.asmx";

        readonly HttpListener listener = new HttpListener();

        public BackOfficeState State { get; }
        public string Url { get; }

        public SoapServer(int port, BackOfficeState state)
        {
            State = state;
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
        }

        public static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: BackOffice.exe PORT [SERVER_VERSION]");
                return 1;
            }
            int version = args.Length > 1 ? int.Parse(args[1]) : 20210813;
            var state = BackOfficeState.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackOfficeData.xml"), DateTime.UtcNow, version);
            var server = new SoapServer(int.Parse(args[0]), state);
            server.Start();
            Console.WriteLine("CAPInteropService stand-in at " + server.Url + Path + ", DB name " + state.DBName + ", server version " + version);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        void Handle(HttpListenerContext context)
        {
            XElement body;
            int status = 200;
            try
            {
                if (context.Request.Url.AbsolutePath != Path)
                    throw new InvalidOperationException("No service at " + context.Request.Url.AbsolutePath);
                var operation = XDocument.Load(context.Request.InputStream).Root.Element(soap + "Body").Elements().First();
                body = Answer(operation);
            }
            catch (Exception e)
            {
                status = 500;
                body = new XElement(soap + "Fault",
                    new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", e.Message),
                    new XElement("detail"));
            }
            var envelope = new XElement(soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XAttribute(XNamespace.Xmlns + "xsi", xsi),
                new XAttribute(XNamespace.Xmlns + "xsd", xsd),
                new XElement(soap + "Body", body));
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        XElement Answer(XElement operation)
        {
            string name = operation.Name.LocalName;
            Func<string, string> text = n => (string)operation.Element(tns + n) ?? "";
            Func<string, string> password = n => Encoding.UTF8.GetString(Convert.FromBase64String(text(n)));
            var response = new XElement(tns + name + "Response");
            switch (name)
            {
                case "ValidateUser":
                    {
                        string message;
                        bool ok = State.ValidateUser(text("DBName"), text("UserId"), password("Password"), out message);
                        response.Add(Typed(name + "Result", ok, false), new XElement(tns + "message", message));
                        break;
                    }
                case "ChangePassword":
                    {
                        string message;
                        int done = State.ChangePassword(text("DBName"), text("UserId"), password("OldPassword"), password("NewPassword"), out message);
                        response.Add(Typed(name + "Result", done, false), new XElement(tns + "message", message));
                        break;
                    }
                case "ExecuteProc":
                    {
                        var parameters = operation.Element(tns + "Params")?.Elements().Select(Value).ToArray() ?? new object[0];
                        object result = State.ExecuteProc(text("DBName"), text("UserId"), password("Password"), text("ProgID"), text("FuncName"), parameters);
                        response.Add(Typed(name + "Result", result, true));
                        break;
                    }
                default:
                    throw new InvalidOperationException("Unknown operation " + name);
            }
            return response;
        }

        /// <summary>Reads one anyType element by its xsi:type.</summary>
        static object Value(XElement element)
        {
            string type = (string)element.Attribute(xsi + "type") ?? "";
            string value = element.Value;
            switch (type.Substring(type.IndexOf(':') + 1))
            {
                case "int": return int.Parse(value, CultureInfo.InvariantCulture);
                case "long": return long.Parse(value, CultureInfo.InvariantCulture);
                case "boolean": return System.Xml.XmlConvert.ToBoolean(value);
                case "ArrayOfAnyType": return element.Elements().Select(Value).ToArray();
                default: return value;
            }
        }

        /// <summary>Writes a value as the proxy reads it: typed with xsi:type when it is an object.</summary>
        static XElement Typed(string name, object value, bool asObject)
        {
            var element = new XElement(tns + name);
            string type;
            if (value is object[] items)
            {
                type = "ArrayOfAnyType";
                element.Add(items.Select(item => Typed("anyType", item, true)));
            }
            else if (value is bool b)
            {
                type = "xsd:boolean";
                element.Value = b ? "true" : "false";
            }
            else if (value is int)
            {
                type = "xsd:int";
                element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else
            {
                type = "xsd:string";
                element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (asObject)
                element.Add(new XAttribute(xsi + "type", type));
            return element;
        }
    }
}
