// Replaces the online registration web service (RegisterProduct of the contract in 012
// RegService/Service1.cs, reached over basicHttpBinding): a SOAP 1.1 responder on 127.0.0.1 (port
// 8735, or the first argument) that answers every RegisterProduct with ErrorCode -43, "not paid",
// and no unlock number, whatever the request holds. It never registers anything.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace RegService
{
    public static class Program
    {
        public const int NOT_PAID = -43;

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Data = "http://schemas.datacontract.org/2004/07/GALVATRARegService";

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8735;
            Start(port);
            Console.WriteLine("RegService listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Serves on a background thread until the returned listener is stopped.
        /// </summary>
        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext());
                    }
                    catch (Exception)
                    {
                        // stopped, or the caller went away
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context)
        {
            try
            {
                // The answer is named after the call, in the call's own namespace.
                XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                XNamespace ns = call.Name.Namespace;
                var answer = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                    new XElement(Soap + "Body",
                        new XElement(ns + (call.Name.LocalName + "Response"),
                            new XElement(ns + (call.Name.LocalName + "Result"),
                                new XElement(Data + "ErrorCode", NOT_PAID),
                                new XElement(Data + "ErrorMsg", "The licence is not paid.")))));
                byte[] body = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception)
            {
                context.Response.StatusCode = 400;
            }
            context.Response.Close();
        }
    }
}
