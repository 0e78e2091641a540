using Cassini;
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Security.Principal;

namespace NorsaVex.ImportExport.WSExport
{
    public class InternalAspServer
    {
        /// <summary>
        /// Static, so all instances share these; a second constructor call changes what the first
        /// instance's Start uses.
        /// </summary>
        private static string appPath, portString, virtRoot;
        private Cassini.Server server;
        int noOfTry = 0;
        bool portAccepted = false;
        public InternalAspServer(string path, string port, string root)
        {
            appPath = path;
            portString = port;
            virtRoot = root;
            portAccepted = false;
            noOfTry = 0;
        }
        private void ParseArgs()
        {
            //Verify default Server settings
            if (portString == null) portString = "80";
            if (virtRoot == null) virtRoot = "/";
            if (appPath == null) appPath = string.Empty;
        }
        /// <summary>
        /// Returns the bound port, or an empty string for a missing directory, a bad or
        /// non-positive port, or a root without a leading '/'.
        /// </summary>
        public string Start()
        {
            if (appPath.Length == 0 || !Directory.Exists(appPath))
            {
                return string.Empty;
            }
            int port = -1;
            try { port = int.Parse(portString); } catch { }
            if (port <= 0) return string.Empty;
            //Virtual root
            if (virtRoot.Length == 0 || !virtRoot.StartsWith("/")) return string.Empty;
            //Start the Server
            while (!portAccepted && noOfTry < 30)
            {
                try
                {
                    // Tries port, port+1 … port+29 (8082 to 8111 for 8082). A SocketException
                    // means the port is taken. portString ends as the last port tried.
                    portString = (port + noOfTry).ToString();
                    server = new Cassini.Server(port + noOfTry, virtRoot, appPath);
                    server.Start();
                }
                catch (SocketException)
                {
                    noOfTry++;
                    continue;
                }
                catch
                {
                    throw;
                }
                portAccepted = true;
            }
            return portString;
        }
        public void Stop()
        {
            try
            {
                if (server != null)
                {
                    server.Stop();
                    server = null;
                }
            }
            catch { }
        }




    }
}
