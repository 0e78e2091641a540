/*
 * Tests for the web-service export. StartServer writes two configuration files so that the server
 * and its site agree on one remoting port. It saves a definition with a WSExportClient and four
 * import clients, starts a CompassExportServer from that definition and returns a ClientAccess
 * proxy. The tests read buffered, snapshot and configuration data through the proxy and through
 * hand-built SOAP calls, restart a server on the same ports, validate export clients, and drive
 * the in-process buffer directly.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Xml.Linq;
using ClientAccessInterface;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.CompassDb.Setup;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.Server;
using NorsaVex.ImportExport.WSExport;
using Xunit;

namespace NorsaVex.ImportExport.Tests
{
    /// <summary>
    /// Import client of the tests whose first value ("name.1") has its measurement setup in Compass.
    /// </summary>
    [Serializable]
    public class CompassSampleClient : SampleImportClient, ICompassSetup
    {
        public CompassSampleClient() { }
        /// <summary>
        /// Deserialization constructor; it only passes the serialized state to the base class,
        /// because this type adds no fields.
        /// </summary>
        protected CompassSampleClient(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// CVM and Database are fixed, so the configuration entry asserted in the first test starts
        /// with "srv/db/".
        /// </summary>
        public string CVM { get { return "srv"; } }
        public string Database { get { return "db"; } }
        public bool SetupDefined { get { return true; } }
        public List<string> ChannelNames { get { return new List<string>(); } }
        /// <summary>
        /// Only the key Name + ".1" has a setup. For a client named "pump" that is "pump.1"; any
        /// other key gets null, so that value has no measurement setup.
        /// </summary>
        public DisplayValue Setup(string nodeKey) { return nodeKey == Name + ".1" ? AllSetup[0] : null; }

        public DisplayValue[] AllSetup
        {
            get
            {
                // The nodeName "Pump bearing" becomes the TagName that the tests expect for
                // "pump.1" and in the configuration entry. Each get builds a fresh node and array.
                var node = new PlantTreeNode { nodeKey = "srv/db/7/3/1", nodeName = "Pump bearing", kind = NodeType.Measurement, measNode = new MeasurementNode { measName = MeasName.XPDC } };
                return new[] { new DisplayValue(new NodeDetails(node, new NodeDetails()), "srv/db") };
            }
        }
    }

    public class WSExportTests
    {
        /// <summary>
        /// Sets the value of a setting in a configuration file, which is replaced at once: other tests read it meanwhile.
        /// </summary>
        private static void SetSetting(string file, string key, string value)
        {
            XDocument doc = XDocument.Load(file);
            // Single throws unless exactly one add element carries the key, so a missing or
            // duplicated setting fails the test here.
            doc.Descendants("add").Single(add => (string)add.Attribute("key") == key).SetAttributeValue("value", value);
            // The whole document is saved to a side file first, and File.Replace then swaps it in,
            // so a reader finds either the old file or the new one.
            doc.Save(file + ".new");
            File.Replace(file + ".new", file, null);
        }

        /// <summary>
        /// Starts the server on a configuration that exports to the web service (site on sitePort),
        /// and returns the remoting object that it publishes on remotingPort.
        /// </summary>
        private static ClientAccess StartServer(int sitePort, int remotingPort, out CompassExportServer server)
        {
            // The executable's configuration gets the remoting port, and the site's Web.config
            // gets a URL on the same port. Both are written before the server is built and started
            // below.
            SetSetting(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath, "RemoteObjectAccessPort", remotingPort.ToString());
            SetSetting(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompassExportService", "Web.config"), "ClientAccessUrl", String.Format("tcp://127.0.0.1:{0}/ClientAccess", remotingPort));

            // The exporter comes from the plugin's own CreateNewInstance, and only its site port
            // is changed.
            var exporter = (WSExportClient)new WSExportMain().CreateNewInstance();
            exporter.Port = sitePort;
            var def = new ImportExportDefinition
            {
                Exporter = exporter,
                // OPC, Modbus and VDAU clients that have no tags yet have no measurement setups to serve.
                Importers = new List<ImportClient> { new CompassSampleClient { Name = "pump", RequiredImportType = typeof(TestImportPlugin) }, new OpcClientModule.OpcDaClient { Name = "new" }, new Modbus.ModbusClient { Name = "new2" }, new ImporExport.Pdau.PdauClient { Name = "new3" } }
            };
            // A random temporary name keeps runs apart; the file is deleted once Start returns.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cxport");
            ClientSetup.SaveBinaryDocument(def, file);
            server = new CompassExportServer(file);
            server.Start();
            File.Delete(file);
            // Activator.GetObject only builds a remoting proxy for this URL; nothing reaches the
            // server until the first call on it.
            return (ClientAccess)Activator.GetObject(typeof(ClientAccess), String.Format("tcp://127.0.0.1:{0}/ClientAccess", remotingPort));
        }

        /// <summary>
        /// Posts a SOAP 1.1 envelope built by string concatenation, with the method in the
        /// tempuri.org namespace and a matching quoted SOAPAction header. The parameters string is
        /// pasted in unescaped, so it must already be well-formed XML. WebClient throws
        /// WebException on an HTTP error status, such as a fault.
        /// </summary>
        private static string CallWebService(int port, string method, string parameters)
        {
            using (var web = new WebClient())
            {
                web.Headers["Content-Type"] = "text/xml; charset=utf-8";
                web.Headers["SOAPAction"] = "\"http://tempuri.org/" + method + "\"";
                return web.UploadString(String.Format("http://127.0.0.1:{0}/Compass-6000-Export/ClientAccess.asmx", port),
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + method +
                    " xmlns=\"http://tempuri.org/\">" + parameters + "</" + method + "></soap:Body></soap:Envelope>");
            }
        }

        [Fact]
        public void ServerServesTheImportedValuesOverRemotingAndTheWebService()
        {
            // Binding to port 0 lets the OS choose a free port, and the listener keeps it occupied
            // until the finally block. The site is handed this busy port on purpose.
            var busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            int port = ((IPEndPoint)busy.LocalEndpoint).Port;
            CompassExportServer server;
            ClientAccess remote = StartServer(port, CompassServerProcess.FreePort(), out server);
            try
            {
                // The first buffered request drains both imported values, 1.5 and 2.0, ordered by
                // ServerName; the identical request on the next line therefore gets null.
                var buffered = remote.GetData("test", new Options { Since = SinceEnum.AllSinceLastRequest, MaxValues = 10 });
                Assert.Equal(new[] { 1.5, 2.0 }, buffered.OrderBy(item => item.ServerName).Select(item => (double)item.Data.Single().Value));
                Assert.Equal("Pump bearing", buffered.Single(item => item.ServerName == "pump.1").TagName);
                Assert.Null(remote.GetData("test", new Options { Since = SinceEnum.AllSinceLastRequest, MaxValues = 10 }));

                // A snapshot still returns the latest values after the buffer has been drained.
                var snapshot = remote.GetData("test", new Options { Since = SinceEnum.Snapshot });
                Assert.Equal(new[] { 1.5, 2.0 }, snapshot.OrderBy(item => item.ServerName).Select(item => (double)item.Data.Single().Value));

                // Only the client with a setup yields a configuration entry, so Single holds. The
                // entry joins CVM, Database, nodeName and setup number 1.
                var configuration = remote.GetData("test", new Options { Since = SinceEnum.Configuration }).Single();
                Assert.Equal("srv/db/Pump bearing/1", configuration.ServerName + "/" + configuration.Database + "/" + configuration.TagName + "/" + configuration.SetupNumber);
                Assert.Equal(ServerState.Running, remote.GetStatus("test").State);

                // The site moves past the busy port to the next one.
                string web = CallWebService(port + 1, "GetData", "<clientId>web</clientId><option><Since>Snapshot</Since><MaxValues>10</MaxValues></option>");
                // The value 2.0 comes back in the XML as "2", not "2.0".
                Assert.Contains(">1.5</Value>", web);
                Assert.Contains(">2</Value>", web);
                Assert.Contains("<State>Running</State>", CallWebService(port + 1, "GetStatus", "<clientId>web</clientId>"));
            }
            finally
            {
                // Both stops sit in finally, so a failed assertion still frees the server's ports
                // and the busy port.
                server.Stop();
                busy.Stop();
            }
        }

        [Fact]
        public void ServerServesAgainAfterAStop()
        {
            // Both starts below use the same site and remoting ports, so the second server must be
            // able to take them over from the stopped one.
            int port = CompassServerProcess.FreePort(), remotingPort = CompassServerProcess.FreePort();
            CompassExportServer server;
            // One real call goes to the first server before it is stopped, so its ports have been
            // in use.
            StartServer(port, remotingPort, out server).GetStatus("test");
            server.Stop();
            ClientAccess remote = StartServer(port, remotingPort, out server);
            try
            {
                // The new server's buffer holds the two imported values again.
                Assert.Equal(2, remote.GetData("test", new Options { Since = SinceEnum.AllSinceLastRequest, MaxValues = 10 }).Length);
                Assert.Contains("<State>Running</State>", CallWebService(port, "GetStatus", "<clientId>web</clientId>"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void NewWebServiceExportValidatesAndAnIllegalDateFormatDoesNot()
        {
            var main = new WSExportMain();
            var client = (WSExportClient)main.CreateNewInstance();
            // A freshly created export client passes validation, while a DateFormat of "x" yields
            // exactly one error.
            Assert.Empty(main.Validate(client));
            client.DateFormat = "x";
            Assert.Single(main.Validate(client));
            // A client of another export type also yields exactly one error.
            Assert.Single(main.Validate(new SampleExportClient()));
        }

        [Fact]
        public void BufferMergesTheValuesOfAKeyAndCutsThemToMaxValues()
        {
            var access = new ClientAccessImpl(null);
            foreach (double value in new[] { 1.0, 2.0, 3.0 })
                access.Transfer(new ItemValue { TagName = "t", Data = new[] { new TagValue { Value = value } } });
            access.Transfer(new ItemValue { TagName = "u", Data = new[] { new TagValue { Value = 9.0 } } });

            // With MaxValues 2, the three values of "t" merge into one item cut to the first two,
            // 1.0 and 2.0, while "u" brings its single 9.0.
            var buffered = access.GetData("test", new Options { Since = SinceEnum.AllSinceLastRequest, MaxValues = 2 });
            Assert.Equal(new[] { 1.0, 2.0 }, buffered.Single(item => item.TagName == "t").Data.Select(tag => (double)tag.Value));
            Assert.Equal(9.0, (double)buffered.Single(item => item.TagName == "u").Data.Single().Value);
            // A snapshot gives the latest value of "t", 3.0, even though 3.0 is still waiting in
            // the buffer.
            Assert.Equal(3.0, (double)access.GetData("test", new Options { Since = SinceEnum.Snapshot }).Single(item => item.TagName == "t").Data.Single().Value);
            // The next buffered request holds only the leftover 3.0 of "t"; "u" was already
            // delivered, hence Single.
            Assert.Equal(3.0, (double)access.GetData("test", new Options { Since = SinceEnum.AllSinceLastRequest, MaxValues = 2 }).Single().Data.Single().Value);
        }
    }
}
