// Stand-in for the Cassini ASP.NET web server: a small working replacement. HttpListener takes
// the requests on 127.0.0.1 and ASP.NET (System.Web.Hosting) runs them in the site's own domain,
// which loads Cassini.dll from the site's bin folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Cassini
{
    public class Server
    {
        private readonly int port;
        private readonly string virtualPath, physicalPath;
        private HttpListener listener;
        private Host host;

        public Server(int port, string virtualPath, string physicalPath)
        {
            this.port = port;
            this.virtualPath = virtualPath;
            this.physicalPath = physicalPath;
        }

        /// <summary>Serves the site; a SocketException tells that the port is taken.</summary>
        public void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, port);
            probe.Start();
            probe.Stop();
            host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), virtualPath, physicalPath);
            listener = new HttpListener();
            listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}{1}/", port, virtualPath.TrimEnd('/')));
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(o => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            var headers = new List<string>();
            foreach (string name in request.Headers.AllKeys)
            {
                headers.Add(name);
                headers.Add(request.Headers[name]);
            }
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string[] responseHeaders;
            int status;
            byte[] output = host.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), headers.ToArray(), body.ToArray(), out status, out responseHeaders);
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            for (int i = 0; i < responseHeaders.Length; i += 2)
                if (!WebHeaderCollection.IsRestricted(responseHeaders[i], true)) response.Headers[responseHeaders[i]] = responseHeaders[i + 1];
                else if (responseHeaders[i] == "Content-Type") response.ContentType = responseHeaders[i + 1];
            response.OutputStream.Write(output, 0, output.Length);
            response.Close();
        }
    }

    /// <summary>Runs the requests in the ASP.NET domain of the site.</summary>
    public class Host : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        public byte[] Process(string verb, string path, string query, string[] headers, byte[] body, out int status, out string[] responseHeaders)
        {
            var request = new Request(verb, path, query, headers, body);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            status = request.Status;
            responseHeaders = request.ResponseHeaders.ToArray();
            return request.Output.ToArray();
        }
    }

    internal class Request : SimpleWorkerRequest
    {
        private readonly string verb, path;
        private readonly string[] headers;
        private readonly byte[] body;
        public readonly MemoryStream Output = new MemoryStream();
        public readonly List<string> ResponseHeaders = new List<string>();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public int Status = 200;

        public Request(string verb, string path, string query, string[] headers, byte[] body)
            : base(path.Substring(Math.Min(path.Length, HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/').Length + 1)), query, TextWriter.Null)
        {
            this.verb = verb;
            this.path = path;
            this.headers = headers;
            this.body = body;
        }

        public override string GetHttpVerbName() { return verb; }
        public override string GetUriPath() { return path; }
        public override byte[] GetPreloadedEntityBody() { return body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override string GetKnownRequestHeader(int index)
        {
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            for (int i = 0; i < headers.Length; i += 2)
                if (String.Equals(headers[i], name, StringComparison.OrdinalIgnoreCase)) return headers[i + 1];
            return null;
        }

        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
        public override void SendUnknownResponseHeader(string name, string value) { ResponseHeaders.Add(name); ResponseHeaders.Add(value); }
        public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
        public override void EndOfRequest() { Done.Set(); }
    }
}
