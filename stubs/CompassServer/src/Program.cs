// Stand-in for the Compass monitoring server (CVM): a small HTTP server on 127.0.0.1 that holds
// one plant read from CompassPlant.xml and answers the HTTP probes and the SOAP RPC/encoded
// services (LogViewServer, plotServer, impServer) that the import/export plugins call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using NorsaVex.ImportExport.CompassDb.Data;
using NorsaVex.ImportExport.CompassDb.Setup;
using NorsaVex.ImportExport.WebImpExport.Webimp;

namespace NorsaVex.CompassServer
{
    public class Program
    {
        /// <summary>
        /// CompassServer.exe port [plant file]; runs until Enter or Ctrl+C.
        /// </summary>
        public static void Main(string[] args)
        {
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompassPlant.xml");
            var server = new Server(Plant.Load(file), int.Parse(args[0]));
            server.Start();
            Console.WriteLine("CompassServer listening on http://127.0.0.1:{0}/", args[0]);
            Console.ReadLine();
            server.Stop();
        }
    }

    public class Server
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string EncodingNs = "http://schemas.xmlsoap.org/soap/encoding/";

        readonly HttpListener listener = new HttpListener();
        readonly Plant plant;
        /// <summary>
        /// The one place where a service URL maps to its handler: the last segment of the URL
        /// names the service, the proxy type gives the SOAP contract and the handler object has a
        /// method of the same name and parameters for each operation.
        /// </summary>
        readonly Dictionary<string, KeyValuePair<Type, object>> services = new Dictionary<string, KeyValuePair<Type, object>>();
        readonly Dictionary<MethodInfo, XmlSerializer[]> serializers = new Dictionary<MethodInfo, XmlSerializer[]>();

        public Server(Plant plant, int port)
        {
            this.plant = plant;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            services["LogViewServer"] = new KeyValuePair<Type, object>(typeof(logview), new LogViewService(plant));
            services["plotServer"] = new KeyValuePair<Type, object>(typeof(plotServer), new PlotService(plant));
            services["impServer"] = new KeyValuePair<Type, object>(typeof(impServer), new ImpService(plant));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(o => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            string path = context.Request.Url.AbsolutePath;
            string service = path.Substring(path.LastIndexOf('/') + 1);
            byte[] body;
            try
            {
                if (context.Request.HttpMethod == "POST" && services.ContainsKey(service))
                {
                    body = Encoding.UTF8.GetBytes(Invoke(services[service], context.Request));
                    response.ContentType = "text/xml; charset=utf-8";
                }
                else if (path == "/index.html") body = Encoding.UTF8.GetBytes("<html><body>" + plant.Name + "</body></html>");
                else if (path.EndsWith("/version.php")) body = Encoding.UTF8.GetBytes(string.Format("Compass 7122 interface {0}<br>", plant.Version));
                else if (path == "/Xplorer/config/mstates") body = Encoding.UTF8.GetBytes(plant.MachineStatesFile());
                else
                {
                    response.StatusCode = 404;
                    body = new byte[0];
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                body = Encoding.UTF8.GetBytes(ex.ToString());
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>
        /// Reads the RPC/encoded call named by the SOAP action, runs the handler's method of the same
        /// name and writes its result as the encoded response.
        /// </summary>
        string Invoke(KeyValuePair<Type, object> service, HttpListenerRequest request)
        {
            string action = request.Headers["SOAPAction"].Trim('"');
            MethodInfo contract = service.Key.GetMethod(action.Substring(action.LastIndexOf('/') + 1));
            XmlSerializer[] pair = Serializers(contract);
            var reader = new XmlTextReader(request.InputStream);
            reader.MoveToContent();
            reader.ReadStartElement("Envelope", SoapNs);
            reader.MoveToContent();
            if (reader.LocalName == "Header") reader.Skip();
            reader.ReadStartElement("Body", SoapNs);
            reader.MoveToContent();
            var args = (object[])pair[0].Deserialize(reader);
            object result = service.Value.GetType().GetMethod(contract.Name).Invoke(service.Value, args);

            var text = new StringWriter();
            var writer = new XmlTextWriter(text);
            writer.WriteStartDocument();
            writer.WriteStartElement("soap", "Envelope", SoapNs);
            writer.WriteAttributeString("xmlns", "soapenc", null, EncodingNs);
            writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            writer.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            writer.WriteStartElement("Body", SoapNs);
            writer.WriteAttributeString("encodingStyle", SoapNs, EncodingNs);
            pair[1].Serialize(writer, new[] { result });
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Flush();
            return text.ToString();
        }

        /// <summary>
        /// Request and response serializers of one operation, mapped the way the proxy maps them.
        /// </summary>
        XmlSerializer[] Serializers(MethodInfo contract)
        {
            lock (serializers)
            {
                if (serializers.ContainsKey(contract)) return serializers[contract];
                var rpc = (SoapRpcMethodAttribute)contract.GetCustomAttributes(typeof(SoapRpcMethodAttribute), false)[0];
                var importer = new SoapReflectionImporter();
                var parameters = new List<XmlReflectionMember>();
                foreach (ParameterInfo p in contract.GetParameters())
                    parameters.Add(new XmlReflectionMember { MemberName = p.Name, MemberType = p.ParameterType, SoapAttributes = new SoapAttributes(p) });
                var result = new XmlReflectionMember { MemberName = contract.Name + "Result", MemberType = contract.ReturnType, SoapAttributes = new SoapAttributes(contract.ReturnTypeCustomAttributes) };
                XmlMembersMapping input = importer.ImportMembersMapping(contract.Name, rpc.RequestNamespace, parameters.ToArray(), true, true, false);
                XmlMembersMapping output = importer.ImportMembersMapping(contract.Name + "Response", rpc.ResponseNamespace, new[] { result }, true, true, false);
                return serializers[contract] = XmlSerializer.FromMappings(new XmlMapping[] { input, output });
            }
        }
    }
}
