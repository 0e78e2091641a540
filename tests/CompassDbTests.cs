/*
 * Tests that drive the Compass import module against a separate Compass server program, started
 * per test on a free port of 127.0.0.1. CompassServerProcess launches it under mono, blocks until
 * it prints its first line, and stops it by writing an empty line to its input. CompassDbTests all
 * sit in one xUnit collection because CompassBackend.Instance is shared, so a test's clients,
 * caches and bypass flag are seen by the next. Dialogs are answered by handlers registered with
 * WhenShown or AnsweringDialogs before the action that opens them. CompassKeyAndTimeTests check
 * NodeKey parsing and UnixTime conversion without a server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.FileExport;
using NorsaVex.ImportExport.IOCore;
using Xunit;
using static NorsaVex.ImportExport.Tests.Dialogs;
using CompassClient = NorsaVex.ImportExport.CompassDb.CompassDb;
using Setup = NorsaVex.ImportExport.CompassDb.Setup;

namespace NorsaVex.ImportExport.Tests
{
    /// <summary>
    /// The Compass server stand-in run as its own program on a free port of 127.0.0.1.
    /// </summary>
    public sealed class CompassServerProcess : IDisposable
    {
        /// <summary>
        /// Set to null by Dispose, so a second Dispose returns at once; the polling test relies on
        /// this by disposing both mid-test and in its finally block.
        /// </summary>
        Process process;
        public readonly string Cvm;

        /// <summary>
        /// With an empty plantFile the program gets only the port on its command line.
        /// </summary>
        public CompassServerProcess(string plantFile = "")
        {
            Cvm = "127.0.0.1:" + FreePort();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompassServer.exe");
            // Input and output are redirected so that the constructor can wait for the ready line
            // and Dispose can send the stop line.
            process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2}", exe, Cvm.Split(':')[1], plantFile)) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // The first output line is taken as the sign that the server listens; tests connect
            // only after it.
            process.StandardOutput.ReadLine();
        }

        /// <summary>A temporary copy of the plant whose server reports the given version.</summary>
        public static string PlantFile(string version)
        {
            string plant = Path.GetTempFileName();
            // Only the Version attribute changes, e.g. PlantFile("3.6.0") makes a server whose
            // client Service URL holds "3.6"; the caller deletes the file.
            File.WriteAllText(plant, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompassPlant.xml")).Replace("Version=\"6.14.2\"", "Version=\"" + version + "\""));
            return plant;
        }

        /// <summary>
        /// Binding port 0 lets the OS pick a free port, which is read and released again before it
        /// is returned.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            if (process == null) return;
            // An empty line asks the server program to exit; if it has not ended within 5000 ms it
            // is killed.
            process.StandardInput.WriteLine();
            if (!process.WaitForExit(5000)) process.Kill();
            process.Dispose();
            process = null;
        }
    }

    /// <summary>
    /// The Compass backend is one shared instance, so every test that reaches it runs in this one
    /// collection.
    /// </summary>
    [Collection("CompassBackend")]
    public class CompassDbTests
    {
        /// <summary>
        /// Depth-first, parent before its children, so the list holds every DBTreeNode below node
        /// but not node itself.
        /// </summary>
        static List<DBTreeNode> Descendants(TreeNode node)
        {
            var all = new List<DBTreeNode>();
            foreach (DBTreeNode child in node.Nodes)
            {
                all.Add(child);
                all.AddRange(Descendants(child));
            }
            return all;
        }

        /// <summary>
        /// Returns a client of database "Demo" whose filter includes every measurement: the Filter
        /// dialog is answered with OK before the menu click that opens it; root receives the
        /// client's tree.
        /// </summary>
        internal static CompassClient ClientWithAllTags(CompassDBMain main, string cvm, out DBTreeNode root)
        {
            var client = (CompassClient)main.CreateNewInstance(cvm, "Demo");
            root = (DBTreeNode)main.GetClientHierachi(client);
            WhenShown<Filter>(f => f.DialogResult = DialogResult.OK);
            main.ContextMenu(root).Single(m => m.Text == "Create new Filter").PerformClick();
            return client;
        }

        [Fact]
        public void CreatesClientFromDialogForDatabaseOfTheCvm()
        {
            string plant = CompassServerProcess.PlantFile("3.6.0");
            using (var server = new CompassServerProcess(plant))
            {
                var main = new CompassDBMain();
                // The dialog's controls are found by the names "cvm" and "database"; setting
                // DialogResult accepts it.
                WhenShown<CompassDialog>(d =>
                {
                    d.Controls["cvm"].Text = server.Cvm;
                    d.Controls["database"].Text = "Demo";
                    d.DialogResult = DialogResult.OK;
                });
                var client = (CompassClient)main.CreateNewInstance();

                Assert.Equal("Demo", client.Name);
                Assert.Equal(server.Cvm, client.CVM);
                Assert.True(client.ClassicDb);
                Assert.Equal(InputType.SoapRequest, client.Input);
                Assert.False(client.SetupDefined);
                // The plant's version 3.6.0 is cut to major.minor in the plotServer URL.
                Assert.Equal(string.Format("http://{0}/cgi-bin/compass_ie/3.6/plotServer", server.Cvm), client.Service);
                Assert.Equal("Demo", CompassBackend.Instance.GetDatabases(server.Cvm).Single().DBName);
                // Asking for a database the server lacks shows a message box, closed here, and
                // yields null.
                WhenShown<Form>(box => box.Close());
                Assert.Null(main.CreateNewInstance(server.Cvm, "Nonexistent"));
            }
            File.Delete(plant);
        }

        [Fact]
        public void ShowsPlantTreeWithMeasurementTagsOfTheServer()
        {
            using (var server = new CompassServerProcess())
            {
                var main = new CompassDBMain();
                var client = (CompassClient)main.CreateNewInstance(server.Cvm, "Demo");
                var root = (DBTreeNode)main.GetClientHierachi(client);

                // Node keys read server/database/node id, and for measurements machine state and
                // setup number; the root is node 1.
                Assert.Equal(server.Cvm + "/Demo/1", root.NodeKey);
                Assert.Equal(new[] { "Pump 1 (Machine State)", "Fan 2 (Machine State)" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // 11/3/2 is node 11, machine state 3, setup 2; state 3 is named "Running", which
                // shows in the parent's text and the tag's second identifier.
                var measurement = Descendants(root).Single(n => n.NodeKey == server.Cvm + "/Demo/11/3/2");
                Assert.Equal("Pump 1 DE (Running)", measurement.Parent.Text);
                var tag = (DbMeasurementTag)measurement.MeasNode;
                Assert.Equal("Running", tag.Input.Identifiers[1].IdValue);
                Assert.Equal("um", tag.Setup.Unit);
                Assert.Empty(tag.Validate());
                Assert.Equal(80f, CompassBackend.Instance.GetLimitValue(tag.Setup.MeasurementKey).high);
                var machine = (DbMeasurementTag)((DBTreeNode)root.Nodes[0]).MeasNode;
                // The machine node carries the measurement of machine state 6 and setup 0.
                Assert.Equal(server.Cvm + "/Demo/10/6/0", machine.Setup.MeasurementKey);
            }
        }

        [Fact]
        public void FilterChoosesTheMeasurementsOfTheCheckedNodes()
        {
            using (var server = new CompassServerProcess())
            {
                var main = new CompassDBMain();
                DBTreeNode root;
                var client = ClientWithAllTags(main, server.Cvm, out root);

                Assert.Equal(client.Name + "/" + root.NodeKey, client.FilterKey);
                // The server prefix is cut off and the keys sorted, so the order of Tags does not
                // matter; six measurements come from the plant.
                Assert.Equal(new[] { "/Demo/10/6/0", "/Demo/11/3/1", "/Demo/11/3/2", "/Demo/12/3/1", "/Demo/20/6/0", "/Demo/21/3/1" },
                    client.Tags.Select(t => ((DbMeasurementTag)t).Setup.MeasurementKey.Substring(server.Cvm.Length)).OrderBy(k => k));

                // Narrowing the measurement-name filter to XPCYPP and confirming the filter again
                // leaves only the 11/3/2 measurement.
                client.MeasNameFilter = new List<Setup.MeasName> { Setup.MeasName.XPCYPP };
                WhenShown<Filter>(f => f.DialogResult = DialogResult.OK);
                main.ContextMenu(root).Single(m => m.Text == "Edit Filter").PerformClick();
                Assert.Equal(server.Cvm + "/Demo/11/3/2", ((DbMeasurementTag)client.Tags.Single()).Setup.MeasurementKey);
            }
        }

        [Fact]
        public void SelectionCsvLinesAreSavedLoadedAndDecoded()
        {
            string file = Path.GetTempFileName();
            try
            {
                new FileHandler().SaveCSVLines(file, new[] { "ServerName;DatabaseName;NodeName;MachineState;SetupNumber", "cvm:1;Demo;Pump 1 DE;Running;2 (x)", "cvm:1;Demo;Pump 1" });
                // Loading returns nine lines with "###" first, so the saved rows are wrapped in
                // added lines; index 4 is the first data row and index 5 the three-field row.
                List<string> lines = new FileHandler().LoadCSVLines(file);
                // CsvDecoder is private and nested, so it is built and read by reflection: Valid
                // is a property, the other values are fields.
                Type decoder = typeof(CompassDBMain).GetNestedType("CsvDecoder", BindingFlags.NonPublic);
                Func<string, object[]> decode = line =>
                {
                    object d = Activator.CreateInstance(decoder, line);
                    return new[] { "Valid", "Server", "Database", "NodeName", "MachineState", "SetupNumber" }
                        .Select(n => n == "Valid" ? decoder.GetProperty(n).GetValue(d, null) : decoder.GetField(n).GetValue(d)).ToArray();
                };

                Assert.Equal(9, lines.Count);
                Assert.Equal("###", lines[0]);
                // The setup field "2 (x)" decodes to the number 2 from its leading digits.
                Assert.Equal(new object[] { true, "cvm:1", "Demo", "Pump 1 DE", "Running", 2 }, decode(lines[4]));
                // A row of three fields is invalid, with empty texts and setup number -1.
                Assert.Equal(new object[] { false, "", "", "", "", -1 }, decode(lines[5]));
                // A non-numeric setup field gives 0, not the -1 of a too-short row.
                Assert.Equal(0, decode("a;b;c;d;x")[5]);

                // A file that cannot be created is reported instead of ending the export.
                WhenShown<Form>(box => box.Close());
                // The path lies under a file, so it cannot be created; the message box that
                // reports it is closed by the handler.
                new FileHandler().SaveCSVLines(Path.Combine(file, "list.csv"), lines);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void ValidatesCopiesCleansUpAndSavesClientInCxport()
        {
            using (var server = new CompassServerProcess())
            {
                var main = new CompassDBMain();
                DBTreeNode root;
                var client = ClientWithAllTags(main, server.Cvm, out root);
                Assert.Empty(main.Validate(new List<ImportClient> { client }));

                var copy = (CompassClient)main.Copy(client);
                // The copy gets "_1" appended because a client named Demo already exists.
                Assert.Equal("Demo_1", copy.Name);
                Assert.Equal(client.Service, copy.Service);
                copy.UpdateTags(client.Tags);
                Assert.Equal(client.Tags, copy.Tags);
                // An update rate of 601 and a null CVM together make validation report two
                // entries.
                copy.UpdateRate = 601;
                copy.CVM = null;
                Assert.Equal(2, main.Validate(new List<ImportClient> { copy }).Count);
                ((DbMeasurementTag)client.Tags[1]).Input.Identifiers[2].IdValue = "9";
                // A setup identifier of "9" that differs from the key's setup number makes
                // validation report two entries; the next line restores it from the key.
                Assert.Equal(2, main.Validate(new List<ImportClient> { client }).Count);
                ((DbMeasurementTag)client.Tags[1]).Input.Identifiers[2].IdValue = new NodeKey(((DbMeasurementTag)client.Tags[1]).Setup.MeasurementKey).SetupNo.ToString();

                // A second client of the same database, made while the first one's setup is cached.
                var second = (CompassClient)main.CreateNewInstance(server.Cvm, "Demo");
                // Building the tree of the second client while the first client's setup is cached.
                main.GetClientHierachi(second);
                string file = Path.GetTempFileName();
                try
                {
                    // Binary save and load keep the key, the tags and equality with the saved
                    // client.
                    ClientSetup.SaveBinaryDocument(new ImportExportDefinition { Importers = new List<ImportClient> { client } }, file);
                    var loaded = (CompassClient)((ImportExportDefinition)ClientSetup.LoadBinaryDocument(file)).Importers.Single();
                    Assert.Equal(client.InfoKey, loaded.InfoKey);
                    Assert.Equal(client.Tags.Length, loaded.Tags.Length);
                    Assert.Equal(((DbMeasurementTag)client.Tags[1]).Setup.MeasurementKey, ((DbMeasurementTag)loaded.Tags[1]).Setup.MeasurementKey);
                    Assert.Empty(loaded.Validate());
                    Assert.True(loaded.Equals(client));
                    // As in a session that never reached the server: no machine-state enum of its own.
                    CompassBackend.Instance.MSEnumTable.Remove(server.Cvm);
                    Assert.Empty(loaded.Validate());
                    // Export writes the CSV selection to file + ".csv"; Import reads it back, with
                    // its Filter dialog confirmed with OK.
                    AnsweringDialogs(() => main.ContextMenu(root).Single(m => m.Text.StartsWith("Export")).PerformClick(), f => Answer(f, file + ".csv"));
                    AnsweringDialogs(() => main.ContextMenu(root).Single(m => m.Text.StartsWith("Import")).PerformClick(), f =>
                    {
                        if (f is Filter) f.DialogResult = DialogResult.OK;
                        return f is Filter || Answer(f, file + ".csv");
                    });
                    Assert.Contains(client.Tags, t => ((DbMeasurementTag)t).Setup.MeasurementKey == server.Cvm + "/Demo/11/3/2");

                    main.Cleanup(client);
                    // Cleanup removes the client from the shared backend.
                    Assert.False(CompassBackend.Instance.ClientExist(client.InfoKey));
                    // Saved without the first client, the second one loads with its tree.
                    ClientSetup.SaveBinaryDocument(new ImportExportDefinition { Importers = new List<ImportClient> { second } }, file);
                    var loadedSecond = (CompassClient)((ImportExportDefinition)ClientSetup.LoadBinaryDocument(file)).Importers.Single();
                    Assert.NotEmpty(main.GetClientHierachi(loadedSecond).Nodes);
                }
                finally { File.Delete(file); File.Delete(file + ".csv"); }

                // Once the first client is cleaned up, a new client of the database gets the plain
                // name Demo again.
                Assert.Equal("Demo", main.CreateNewInstance(server.Cvm, "Demo").Name);
            }
        }

        [Fact]
        public void PollsLastValuesOnceThenEventsAndReportsConnection()
        {
            // Not in a using block: the server is stopped mid-test, and Dispose may run twice.
            var server = new CompassServerProcess();
            var main = new CompassDBMain();
            DBTreeNode root;
            // The client is built on its own CompassDBMain; main only serves the import service.
            var client = ClientWithAllTags(new CompassDBMain(), server.Cvm, out root);
            client.UpdateRate = 1;
            var batches = new List<ScalarDataItem[]>();
            var states = new List<ConnectionState>();
            IImportService service = main;
            // The callbacks run on other threads, so both lists are locked on each add and read.
            service.DataChangedCallback += data => { lock (batches) batches.Add(data); };
            service.ConnectionChanged += (name, node, state) => { lock (states) states.Add(state); };
            try
            {
                bool initialized = service.Initialize(new ImportExportDefinition { Importers = new List<ImportClient> { client } }, true);
                Assert.True(initialized);
                // Waits at most 100 × 100 ms = 10 s for three batches.
                for (int i = 0; i < 100 && batches.Count < 3; i++) Thread.Sleep(100);
                lock (batches)
                {
                    Assert.True(batches.Count >= 3);
                    // The first batch holds the last value of all six tags, timestamps in UTC; the
                    // later batches are empty because the unchanged values bring no events.
                    Assert.Equal(6, batches[0].Length);
                    Assert.Equal(2.5, batches[0].Single(v => v.ClientHandle == server.Cvm + "/Demo/11/3/1").Value);
                    Assert.All(batches[0], v => Assert.Equal(DateTimeKind.Utc, v.Timestamp.Kind));
                    Assert.Equal(0, batches[0].Single(v => v.ClientHandle == server.Cvm + "/Demo/20/6/0").Value);
                    Assert.All(batches.Skip(1), b => Assert.Empty(b));
                }
                server.Dispose();
                Thread.Sleep(2500);
                // After the server is stopped and 2.5 s pass, the states reported are Connected
                // and then GoingOnline, in that order.
                lock (states) Assert.Equal(new[] { ConnectionState.Connected, ConnectionState.GoingOnline }, states.ToArray());
            }
            finally
            {
                main.Cleanup(client);
                server.Dispose();
            }
        }

        [Fact]
        public void ServerExportsTheCompassValuesOfASavedConfigurationToAFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cxport");
            using (var compass = new CompassServerProcess())
            {
                DBTreeNode root;
                var exporter = (FileExportClient)new FileExporter().CreateNewInstance();
                exporter.SavePath = dir;
                var client = ClientWithAllTags(new CompassDBMain(), compass.Cvm, out root);
                client.UpdateRate = 1;
                ClientSetup.SaveBinaryDocument(new ImportExportDefinition { VersionId = "1", Exporter = exporter, Importers = new List<ImportClient> { client } }, file);
                // The backend's state for this database is cleared so the server run builds it
                // from the saved file alone.
                CompassBackend.Instance.CleanUp(client.CVM, client.Database);

                string text = ServerRun.ExportedText(file, dir, "/Demo/21/3/1;");
                // Each exported line holds ";" + server + key + ";" + value, e.g. 2.5 for node 11,
                // machine state 3, setup 1.
                Assert.Contains(string.Format(";{0}/Demo/11/3/1;2.5", compass.Cvm), text);
                Assert.Contains(string.Format(";{0}/Demo/12/3/1;1.75", compass.Cvm), text);
                Assert.Contains(string.Format(";{0}/Demo/21/3/1;55", compass.Cvm), text);
            }
            Directory.Delete(dir, true);
            File.Delete(file);
        }

        [Fact]
        public void UnreachableCvmIsBypassedWithoutServerCalls()
        {
            // A port taken from FreePort has no listener, so the CVM cannot be reached.
            string cvm = "127.0.0.1:" + CompassServerProcess.FreePort();
            var main = new CompassDBMain();
            try
            {
                // A failed version check switches the backend to bypass mode, after which lookups
                // return empty or null.
                Assert.False(CompassBackend.Instance.InitBackendVersion(cvm));
                Assert.True(CompassBackend.Instance.BypassBackend);
                Assert.Empty(CompassBackend.Instance.GetDatabases(cvm));
                Assert.Null(main.CreateNewInstance(cvm, "Demo"));
                Assert.False(main.CheckConfig(new CompassClient { CVM = cvm, Database = "Demo" }));
                // "1500l" is not a valid port, so the configuration check fails.
                Assert.False(main.CheckConfig(new CompassClient { CVM = "127.0.0.1:1500l", Database = "Demo" }));
            }
            finally { CompassBackend.Instance.CleanUp(cvm, "Demo"); }
            // CleanUp of the CVM ends bypass mode again, so later tests reach their servers.
            Assert.False(CompassBackend.Instance.BypassBackend);
        }

        [Fact]
        public void VersionPageGivesInterfaceVersionAndPlatform()
        {
            string plant = CompassServerProcess.PlantFile("3.6.0");
            try
            {
                // The default plant's version 6.14 gives CheckCvm false while the version is still
                // found, primary machine-state index 3 and an impServer URL with "6.14".
                using (var server = new CompassServerProcess())
                {
                    var check = new CVMCheck(server.Cvm);
                    Assert.False(check.CheckCvm(server.Cvm));
                    Assert.True(check.BackendVersionFound(server.Cvm));
                    Assert.Equal("6.14", check.Version);
                    Assert.True(CompassBackend.Instance.InitBackendVersion(server.Cvm));
                    Assert.Equal(3, CompassBackend.Instance.GetPrimaryMsIndex());
                    Assert.Equal(string.Format("http://{0}/cgi-bin/compass_ie/6.14/impServer", server.Cvm), CompassBackend.Instance.WebImportUrl(server.Cvm));
                }
                using (var server = new CompassServerProcess(plant))
                {
                    Assert.True(new CVMCheck(server.Cvm).CheckCvm(server.Cvm));
                    Assert.True(CompassBackend.Instance.InitBackendVersion(server.Cvm));
                    // With the 3.6.0 plant CheckCvm holds and the primary machine-state index
                    // becomes 8.
                    Assert.Equal(8, CompassBackend.Instance.GetPrimaryMsIndex());
                }
            }
            finally { File.Delete(plant); }
        }

        [Fact]
        public void MachineStateNamesComeFromTextsThenFromServer()
        {
            // Before any server is asked, names come from built-in texts: 7 is "(Invalid)", 10 has
            // no name, and -1 maps to XPINVALIDSTATE.
            var states = new MachineState();
            Assert.Equal("Stopped", states.AsString(0));
            Assert.Equal("R", states.ShortName(3));
            Assert.Equal("(Invalid)", states.AsString(7));
            Assert.Equal("", states.AsString(10));
            Assert.Equal(Setup.MachineState.XPINVALIDSTATE, states.AsEnum(-1));
            using (var server = new CompassServerProcess())
            {
                List<string> names = states.GetUserDefinedNames(server.Cvm);
                // The server supplies nine names; index 3 is "Running" and 6 "AllStates".
                Assert.Equal(new[] { "Stopped", "Turning", "RunUp", "Running", "CoastDown", "Otherwise", "AllStates", "(Invalid)", "(Primary)" }, names);
                Assert.Equal("U", states.ShortName(2));
                // A new MachineState instance does not reset the names already taken from the
                // server.
                new MachineState();
                Assert.Equal("AllStates", states.AsString(6));
            }
            // An unreachable server still yields nine names.
            Assert.Equal(9, states.GetUserDefinedNames("127.0.0.1:" + CompassServerProcess.FreePort()).Count);
        }
    }

    public class CompassKeyAndTimeTests
    {
        [Fact]
        public void NodeKeyPartsAndFallbacks()
        {
            var key = new NodeKey("127.0.0.1:80/Demo/11/3/2");
            Assert.Equal(new object[] { "127.0.0.1:80", "Demo", 11, 3, 2 }, new object[] { key.Server, key.Database, key.NodeId, key.MachineState, key.SetupNo });
            var shortKey = new NodeKey("srv");
            // A key of a server name alone gives the database "???" and -1 for every number.
            Assert.Equal(new object[] { "???", -1, -1, -1 }, new object[] { shortKey.Database, shortKey.NodeId, shortKey.MachineState, shortKey.SetupNo });
            // A non-numeric node id also falls back to -1.
            Assert.Equal(-1, new NodeKey("srv/db/x/y/z").NodeId);
        }

        [Fact]
        public void UnixTimeConvertsSecondsSince1970BothWays()
        {
            // 86401.5 s is one day, one second and 500 ms after 1970-01-01, i.e. 1970-01-02
            // 00:00:01.500.
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 1, 500), UnixTime.ToDateTime(86401.5));
            Assert.Equal(86401.5, UnixTime.FromDateTime(new DateTime(1970, 1, 2, 0, 0, 1, 500)));
            // The offset is static, so the finally block resets it to zero for other tests; with
            // one hour, second 0 maps to 01:00 and back.
            UnixTime.ServerTimeOffset = TimeSpan.FromHours(1);
            try
            {
                Assert.Equal(new DateTime(1970, 1, 1, 1, 0, 0), UnixTime.ToDateTime(0));
                Assert.Equal(0, UnixTime.FromDateTime(new DateTime(1970, 1, 1, 1, 0, 0)));
            }
            finally { UnixTime.ServerTimeOffset = TimeSpan.Zero; }
        }
    }
}
