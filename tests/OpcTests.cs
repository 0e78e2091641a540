/*
 * Tests of the OPC DA import plugin against the in-process server registered under ProgId. They
 * cover creating a client through the OPC dialog, browsing and node filters, reloading, copying
 * and renaming, a full CompassExportServer run writing to files, read polling with alarms, slow
 * polls that must not overlap, and retries after a refused connect. Client builds an OpcDaClient
 * on this machine with one tag per item, each mapped to itself with setup 1. Run starts the
 * plugin, collects what its three events deliver into concurrent queues, and stops it after the
 * given time. OpcCompassTests holds the tests that need a Compass server process; it joins the
 * CompassBackend collection, so xUnit does not run those tests in parallel with the Modbus tests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using log4net.Appender;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using NorsaVex.ImportExport.CompassDb.Wimp;
using NorsaVex.ImportExport.FileExport;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.OpcClientModule;
using NorsaVex.ImportExport.Server;
using Xunit;
using static NorsaVex.ImportExport.Tests.Dialogs;

namespace NorsaVex.ImportExport.Tests
{
    public class OpcTests
    {
        // The ProgID of the in-process server in stubs/OPCDA.NET.
        internal const string ProgId = "OpcStandIn.Simulation.1";

        /// <summary>
        /// Output identifiers are set to the item and "1", so received client handles read item +
        /// "/1", as the asserts expect. name and progId may be null when only the tags are wanted.
        /// </summary>
        internal static OpcDaClient Client(string name, string progId, InputType input, params string[] items)
        {
            var client = new OpcDaClient {Name = name, ServerPC = Environment.MachineName, OPCServer = progId, UpdateRate = 1, Input = input, AlarmNode = "Alarms"};
            // An array of OPCMeasurementTag, as the plugin's node filter makes it.
            client.Tags = items.Select(item =>
            {
                var tag = new OPCMeasurementTag();
                tag.Input.Identifiers[0].IdValue = item;
                tag.Output.Identifiers[0].IdValue = item;
                tag.Output.Identifiers[1].IdValue = "1";
                return tag;
            }).ToArray();
            return client;
        }

        private class Received
        {
            /// <summary>
            /// Concurrent queues, because the events fire on the plugin's threads while the test
            /// thread reads the results after Stop.
            /// </summary>
            public readonly ConcurrentQueue<ScalarDataItem> Values = new ConcurrentQueue<ScalarDataItem>();
            public readonly ConcurrentQueue<DataObjectItem> Objects = new ConcurrentQueue<DataObjectItem>();
            public readonly ConcurrentQueue<ConnectionState> States = new ConcurrentQueue<ConnectionState>();
        }

        /// <summary>Starts the plugin as the server does, lets its timer (first tick after 5 s) run, and stops it.</summary>
        private static Received Run(int milliseconds, params ImportClient[] clients)
        {
            var received = new Received();
            IImportService plugin = new OpcdaPlugin();
            plugin.DataChangedCallback += data => Array.ForEach(data, received.Values.Enqueue);
            plugin.ObjectChangedCallback += data => Array.ForEach(data, received.Objects.Enqueue);
            plugin.ConnectionChanged += (server, node, state) => received.States.Enqueue(state);
            // Initialize with true starts the timer. Since the first tick comes after 5 s,
            // Run(7500) leaves about 2.5 s of ticks and Run(8000) about 3 s.
            Assert.True(plugin.Initialize(new ImportExportDefinition {Importers = clients.ToList()}, true));
            Thread.Sleep(milliseconds);
            plugin.Stop();
            return received;
        }

        internal static void Click(List<MenuItem> menu, string text)
        {
            // Single throws if no menu item or more than one has this text, so a renamed or
            // duplicated entry fails the test at once.
            menu.Single(item => item.Text == text).PerformClick();
        }

        [Fact]
        public void CreateNewInstanceTakesHostAndServerFromTheDialog()
        {
            // The handler is registered before CreateNewInstance shows the dialog. Browse then OK
            // picks the server, and its ProgId also becomes the client's name.
            WhenShown<OPCDialog>(dialog =>
            {
                Control<Button>(dialog, "browseOPC").PerformClick();
                Control<Button>(dialog, "okbutton").PerformClick();
            });
            var client = (OpcDaClient) new OpcdaPlugin().CreateNewInstance();

            Assert.Equal(ProgId, client.OPCServer);
            Assert.Equal(Environment.MachineName, client.ServerPC);
            Assert.Equal(ProgId, client.Name);
            Assert.Equal(InputType.OPCCallbackRequest, client.Input);
        }

        [Fact]
        public void BrowseBuildsTheItemTreeAndTheNodeFilterSelectsTheCheckedItems()
        {
            var plugin = new OpcdaPlugin();
            var client = Client("browse", ProgId, InputType.OPCCallbackRequest);
            var root = (OPCTreeNode) plugin.GetClientHierachi(client);
            new TreeView().Nodes.Add(root);
            Click(plugin.ContextMenu(root), "Browse...");

            // Browse fills the client's tree. root.Nodes[0] is Plant, and its second child is
            // Line2, a branch with three measurement leaves.
            var line2 = (OPCTreeNode) root.Nodes[0].Nodes[1];
            Assert.Equal(new[] {"Plant"}, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // OPCIdKey is the client name and the item path joined by '/'.
            Assert.Equal("browse/Plant.Line2", line2.OPCIdKey);
            Assert.False(line2.IsMeasNode);
            Assert.Equal(new[] {"Plant.Line2.Speed", "Plant.Line2.Pressure", "Plant.Line2.Flow"}, line2.Nodes.Cast<OPCTreeNode>().Select(n => ((OPCMeasurementTag) n.Tag).GetOpcTagName()));

            // A new filter starts with all nodes checked; Line1 is unchecked before OK.
            WhenShown<NodeFilter>(filter =>
            {
                // The dialog's tree has the client at the top, so Line1 sits below it and Plant,
                // three levels down.
                var tree = Control<ThreeStateTreeView>(filter, "treeView1");
                var line1 = (ThreeStateTreeNode) tree.Nodes[0].Nodes[0].Nodes[0];
                line1.CheckState = CheckState.Unchecked;
                line1.UpdateStateOfRelatedNodes();
                Control<Button>(filter, "OK").PerformClick();
            });
            Click(plugin.ContextMenu(root), "Create new NodeFilter");

            // Only Line2's three items remain as tags, and the filter keeps Line2's key but not
            // Line1's.
            Assert.Equal(new[] {"Plant.Line2.Speed", "Plant.Line2.Pressure", "Plant.Line2.Flow"}, client.Tags.Cast<OPCMeasurementTag>().Select(t => t.GetOpcTagName()));
            Assert.Contains("browse/Plant.Line2", client.NodeFilter);
            Assert.DoesNotContain("browse/Plant.Line1", client.NodeFilter);
            Assert.Equal("browse", client.FilterKey);

            // A tag typed twice into the filter joins the tree once.
            AnsweringDialogs(() => Click(plugin.ContextMenu(root), "Edit NodeFilter"), form =>
            {
                // Add is clicked twice with the same item, and the asserts expect a single node
                // for it among the root's children, next to Plant.
                Control<TextBox>(form, "newTag").Text = "Plant.Line3.Speed";
                Control<Button>(form, "addButton").PerformClick();
                Control<Button>(form, "addButton").PerformClick();
                return Answer(form, null);
            });
            Assert.Single(root.Nodes.Cast<TreeNode>(), n => n.Text == "Plant.Line3.Speed");
        }

        [Fact]
        public void AConfigurationLoadedASecondTimeKeepsTheTagsOfItsFilter()
        {
            var plugin = new OpcdaPlugin();
            var client = Client("reload", ProgId, InputType.OPCCallbackRequest, "Plant.Line1.Speed", "Plant.Line2.Flow");
            client.RequiredImportType = typeof(OpcdaPlugin);
            // The remote host points at a port from FreePort, so the Compass check fails. The
            // results of both Initialize calls are ignored.
            client.RemoteHostName = "127.0.0.1:" + CompassServerProcess.FreePort();
            client.FilterKey = "reload";
            client.NodeFilter = new List<string> {"reload/Plant.Line1.Speed", "reload/Plant.Line2.Flow"};
            var loaded = new ImportExportDefinition {Importers = new List<ImportClient> {client}};
            // Loaded, then loaded again as the workbook does: the first load's client is cleaned up first.
            ((IImportService) plugin).Initialize(loaded, false);
            plugin.GetClientHierachi(client);
            plugin.Cleanup(client);
            ((IImportService) plugin).Initialize(loaded, false);
            // Removes the backend entry made for that host.
            CompassDb.CompassBackend.Instance.CleanUp(client.RemoteHostName, null);
            var root = plugin.GetClientHierachi(client);
            new TreeView().Nodes.Add(root);
            AnsweringDialogs(() => Click(plugin.ContextMenu(root), "Edit NodeFilter"), form => Answer(form, null));
            // Editing the filter and answering it unchanged must keep exactly the two items named
            // in NodeFilter as tags.
            Assert.Equal(new[] {"Plant.Line1.Speed", "Plant.Line2.Flow"}, client.Tags.Cast<OPCMeasurementTag>().Select(t => t.GetOpcTagName()));
        }

        [Fact]
        public void CopyAndRenameOfAClientNamedInItsItemIdsKeepTheTags()
        {
            var plugin = new OpcdaPlugin();
            WhenShown<OPCDialog>(dialog =>
            {
                Control<Button>(dialog, "browseOPC").PerformClick();
                Control<Button>(dialog, "okbutton").PerformClick();
            });
            var client = (OpcDaClient) plugin.CreateNewInstance();
            // Copied as the workbook does it while it has neither tags nor a filter.
            var empty = (OpcDaClient) plugin.Copy(client);
            plugin.CopyFilter(plugin.GetClientHierachi(empty));
            Assert.Null(empty.Tags);
            var tree = new TreeView();
            // The name Line1 also occurs inside item ids such as Plant.Line1.Speed. Copy and
            // rename must change only the part before '/', as the asserts on
            // Line1_1/Plant.Line1.Speed and the six tags check.
            var root = plugin.OnClientRename(client, "Line1");
            tree.Nodes.Add(root);
            Click(plugin.ContextMenu(root), "Browse...");
            AnsweringDialogs(() => Click(plugin.ContextMenu(root), "Create new NodeFilter"), form => Answer(form, null));
            // Answering the new filter unchanged keeps all six browsed items as tags.
            Assert.Equal(6, client.Tags.Length);

            var copy = (OpcDaClient) plugin.Copy(client);
            var copyRoot = plugin.GetClientHierachi(copy);
            tree.Nodes.Add(copyRoot);
            AnsweringDialogs(() => plugin.CopyFilter(copyRoot), form => Answer(form, null));
            Assert.Contains("Line1_1/Plant.Line1.Speed", copy.NodeFilter);
            Assert.Equal(6, copy.Tags.Length);

            root = plugin.OnClientRename(client, "Line2");
            // After the second rename, editing the filter must move the filter key to Line2 and
            // keep all six tags.
            AnsweringDialogs(() => Click(plugin.ContextMenu(root), "Edit NodeFilter"), form => Answer(form, null));
            Assert.Equal("Line2", client.FilterKey);
            Assert.Equal(6, client.Tags.Length);
        }

        [Fact]
        public void ServerExportsTheChangingValuesOfTheStandInAndRandomValues()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var exporter = (FileExportClient) new FileExporter().CreateNewInstance();
            exporter.SavePath = dir;
            var def = new ImportExportDefinition
            {
                Exporter = exporter,
                Importers = new List<ImportClient> {Client("callback", ProgId, InputType.OPCCallbackRequest, "Plant.Line1.Speed"), Client("random", ProgId, InputType.RandomTest, "Random")}
            };
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cxport");
            ClientSetup.SaveBinaryDocument(def, file);

            // CompassExportServer is started from the saved .cxport file, and the file exporter
            // writes its lines into dir.
            var server = new CompassExportServer(file);
            server.Start();
            var lines = new string[0];
            // Polls every 100 ms, at most 150 times (about 15 s), until two lines for
            // Plant.Line1.Speed/1 exist. The directory is read only once it exists.
            for (int i = 0; i < 150 && lines.Count(l => l.Contains(";Plant.Line1.Speed/1;")) < 2; i++, Thread.Sleep(100))
                if (Directory.Exists(dir))
                    lines = Directory.GetFiles(dir).SelectMany(File.ReadAllLines).ToArray();
            server.Stop();
            Directory.Delete(dir, true);
            File.Delete(file);

            // The value is the last ';' field. It is parsed with the invariant culture, so a '.'
            // decimal reads the same on any machine.
            var speeds = lines.Where(l => l.Contains(";Plant.Line1.Speed/1;")).Select(l => double.Parse(l.Split(';').Last(), CultureInfo.InvariantCulture)).ToList();
            Assert.True(speeds.Count >= 2);
            // Every speed must lie between 1450 and 1550, and the values must not all be equal,
            // which shows the callback values change over the run.
            Assert.All(speeds, v => Assert.InRange(v, 1450, 1550));
            Assert.True(speeds.Distinct().Count() > 1);
            Assert.Contains(lines, l => l.Contains(";Random/1;"));
        }

        [Fact]
        public void ReadOfBadAndUncertainItemsGivesAlarms()
        {
            // Flow and Pressure are both read with OPCReadRequest. Flow must come through as
            // MeasurementValue.InvalidValue, while Pressure still gives a value above 3.
            var received = Run(7500, Client("read", ProgId, InputType.OPCReadRequest, "Plant.Line2.Flow", "Plant.Line2.Pressure"));

            // A single Connected state means the client connected once and did not drop during the
            // run.
            Assert.Equal(ConnectionState.Connected, Assert.Single(received.States));

            Assert.Contains(received.Values, v => v.ClientHandle == "Plant.Line2.Flow/1" && v.Value == MeasurementValue.InvalidValue);
            Assert.Contains(received.Values, v => v.ClientHandle == "Plant.Line2.Pressure/1" && v.Value > 3);
            // Grouping by handle and taking the last object keeps the latest alarm for each item.
            var alarms = received.Objects.GroupBy(o => o.ClientHandle).ToDictionary(g => g.Key, g => (GenericAlarmItem) g.Last().Value);
            Assert.Equal(alarmenum.AWIBAD, alarms["Plant.Line2.Flow/1"].AlarmEnum);
            Assert.Equal(alarmenum.AWIUNCERTAIN, alarms["Plant.Line2.Pressure/1"].AlarmEnum);
            // The bad item's alarm must also carry ALASPIKE as its set kind.
            Assert.Equal(AlarmSetEnum.ALASPIKE, alarms["Plant.Line2.Flow/1"].AlrmSetEnum);
        }

        [Fact]
        public void APollThatOutlastsTheUpdateRateIsNotOverlappedByTheNextTicks()
        {
            // most records the highest number of callbacks running at once. Each callback takes
            // 2.5 s against a 1 s update rate, so overlapping ticks would push most above 1 within
            // the 8 s run.
            int running = 0, most = 0;
            IImportService plugin = new OpcdaPlugin();
            // An exporter slower than the update rate of 1 s.
            plugin.DataChangedCallback += data =>
            {
                most = Math.Max(most, Interlocked.Increment(ref running));
                Thread.Sleep(2500);
                Interlocked.Decrement(ref running);
            };
            Assert.True(plugin.Initialize(new ImportExportDefinition {Importers = new List<ImportClient> {Client("slow", ProgId, InputType.RandomTest, "Random")}}, true));
            Thread.Sleep(8000);
            plugin.Stop();
            Assert.Equal(1, most);
        }

        [Fact]
        public void RefusedConnectLeavesTheClientDisconnectedAndIsRetried()
        {
            // A MemoryAppender on the worker's logger at Info collects its messages. Marking the
            // log4net hierarchy as configured keeps it from treating logging as disabled.
            var log = new MemoryAppender();
            var logger = (Logger) OPCWorker.Log.Logger;
            logger.AddAppender(log);
            logger.Level = Level.Info;
            ((Hierarchy) LogManager.GetRepository()).Configured = true;
            var received = Run(8000, Client("refused", "Unknown.Server.1", InputType.OPCCallbackRequest, "Plant.Line1.Speed"));
            // The appender is removed and the level reset to null, so the logger takes its
            // parent's level again for later tests.
            logger.RemoveAppender(log);
            logger.Level = null;

            Assert.Empty(received.Values);
            // An unknown ProgId must give no values and no Connected state.
            Assert.DoesNotContain(ConnectionState.Connected, received.States);
            // At least two connect attempts naming the server within 8 s show that the connect is
            // tried again after it is refused.
            Assert.True(log.GetEvents().Count(e => e.RenderedMessage.StartsWith("Try to connect OPC server") && e.RenderedMessage.Contains("Unknown.Server.1")) >= 2);
        }
    }

    [Collection("CompassBackend")]
    public class OpcCompassTests
    {
        /// <summary>
        /// A client made in the OPC dialog on the CVM's database, with two tags mapped to Compass
        /// measurements of the stand-in's plant.
        /// </summary>
        private static OpcDaClient MappedClient(OpcdaPlugin plugin, string cvm)
        {
            // The dialog is pointed at the CVM and the database Demo before browsing. OK then
            // creates the client that the two mapped tags are put on.
            WhenShown<OPCDialog>(dialog =>
            {
                Control<TextBox>(dialog, "cvm").Text = cvm;
                Control<TextBox>(dialog, "db").Text = "Demo";
                Control<Button>(dialog, "browseOPC").PerformClick();
                Control<Button>(dialog, "okbutton").PerformClick();
            });
            var client = (OpcDaClient) plugin.CreateNewInstance();
            // OpcTests.Client is used only for its tags, so its name and ProgId are passed as
            // null.
            client.Tags = OpcTests.Client(null, null, InputType.OPCCallbackRequest, "Plant.Line1.Speed", "Plant.Line2.Flow").Tags;
            Map(client.Tags[0], "Pump 1 DE", "2");
            Map(client.Tags[1], "Fan 2 bearing", "1");
            client.AlarmNode = "Pump 1";
            return client;
        }

        private static void Map(MeasurementTag tag, string nodeName, string setupNumber)
        {
            tag.Output.Identifiers[0].IdValue = nodeName;
            tag.Output.Identifiers[1].IdValue = setupNumber;
        }

        private static IEnumerable<string> Mapping(ImportClient client)
        {
            // One string per tag, made of item, node name and setup number, so the mappings of two
            // clients compare as ordered sequences.
            return client.Tags.Cast<OPCMeasurementTag>().Select(t => t.GetOpcTagName() + ";" + t.NodeName + ";" + t.SetupNo);
        }

        [Fact]
        public void TagsMappedToCompassMeasurementsValidateAndAnUnknownNodeIsReported()
        {
            using (var server = new CompassServerProcess())
            {
                var plugin = new OpcdaPlugin();
                var client = MappedClient(plugin, server.Cvm);
                // Both nodes exist in Demo, so validation gives no messages. Each tag's
                // measurement key is resolved from the CVM, the database and the mapping.
                Assert.Empty(plugin.Validate(new List<ImportClient> {client}));
                Assert.Equal(new[] {server.Cvm + "/Demo/11/3/2", server.Cvm + "/Demo/21/3/1"}, client.Tags.Cast<OPCMeasurementTag>().Select(t => t.Setup.MeasurementKey));

                var unknown = new OPCMeasurementTag();
                unknown.Input.Identifiers[0].IdValue = "Plant.Line2.Pressure";
                Map(unknown, "Pump 9", "1");
                client.Tags = client.Tags.Concat(new[] {unknown}).ToArray();
                // Pump 9 is not a node in Demo, so the third tag gives a header message and then,
                // in this order, one message for the node and one for the setup number. The double
                // space is part of the expected text.
                Assert.Equal(new[] {"OPC DA: Error(s) in Tag (OpcStandIn.Simulation.1) line 3 !", " -- Tag Plant.Line2.Pressure: Illegal  NodeId/NodeName Pump 9 used!", " -- Tag Plant.Line2.Pressure: Illegal setup number used!"}, plugin.Validate(new List<ImportClient> {client}));
            }
        }

        [Fact]
        public void TagsGoThroughCsvExportAndImportAndACopyKeepsThemThroughRenameAndRemoval()
        {
            string csv = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            using (var server = new CompassServerProcess())
            {
                var plugin = new OpcdaPlugin();
                // The workbook's tree of clients, which the node paths need.
                var tree = new TreeView();
                var source = MappedClient(plugin, server.Cvm);
                var sourceRoot = plugin.GetClientHierachi(source);
                tree.Nodes.Add(sourceRoot);
                // A filter is created first and answered unchanged; then the tags are exported to
                // the csv path.
                AnsweringDialogs(() => OpcTests.Click(plugin.ContextMenu(sourceRoot), "Create new NodeFilter"), form => Answer(form, null));
                AnsweringDialogs(() => OpcTests.Click(plugin.ContextMenu(sourceRoot), "Export tags to .csv file..."), form => Answer(form, csv));

                var target = OpcTests.Client("target", "OpcStandIn.Simulation.1", InputType.OPCCallbackRequest);
                target.RemoteHostName = server.Cvm;
                target.RemoteDatabaseName = "Demo";
                var targetRoot = plugin.GetClientHierachi(target);
                tree.Nodes.Add(targetRoot);
                AnsweringDialogs(() => OpcTests.Click(plugin.ContextMenu(targetRoot), "Import tags from .csv file..."), form => Answer(form, csv));
                // The import must rebuild the same item, node and setup for each tag, in the same
                // order.
                Assert.Equal(Mapping(source), Mapping(target));

                // Copied as the workbook does it: Copy, GetClientHierachi, CopyFilter.
                var copy = (OpcDaClient) plugin.Copy(source);
                var copyRoot = plugin.GetClientHierachi(copy);
                tree.Nodes.Add(copyRoot);
                // CopyFilter is answered unchanged, so the copy keeps the source's full mapping.
                AnsweringDialogs(() => plugin.CopyFilter(copyRoot), form => Answer(form, null));
                // The copy's name is the source's ProgId-based name with _1, and it owns its own
                // tag objects.
                Assert.Equal("OpcStandIn.Simulation.1_1", copy.Name);
                Assert.Equal(Mapping(source), Mapping(copy));
                Assert.NotSame(source.Tags[0], copy.Tags[0]);

                // Renaming also moves the filter key. After Cleanup the source gets a new root
                // node, while the copy keeps its root, and the copy's menu still offers csv
                // export.
                Assert.Equal("renamed", plugin.OnClientRename(source, "renamed").Text);
                Assert.Equal("renamed", source.FilterKey);
                plugin.Cleanup(source);
                Assert.NotSame(sourceRoot, plugin.GetClientHierachi(source));
                Assert.Same(copyRoot, plugin.GetClientHierachi(copy));
                Assert.Contains(plugin.ContextMenu(copyRoot), m => m.Text == "Export tags to .csv file...");
            }
            File.Delete(csv);
        }
    }
}
