/*
 * Excel-hosted tests of the configuration workbook and its MainGuiHandler. A test import plugin,
 * client and tag types give sheets with known labels, an update-rate rule and a command that
 * counts its runs. Every test shares one workbook, opened lazily, so clients get unique names and
 * several tests delete what they make. Helpers find a value cell by its label or a tag cell by its
 * column header, and simulate a user edit by writing the cell and calling the sheet's OnChange.
 * The tests then check that edits, commands, validation, saving, loading, renaming and deleting
 * reach the clients, the tree and the sheets. Dialogs that the GUI opens are answered by callbacks
 * passed to AnsweringDialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Tools.Excel;
using NorsaVex.ImportExport;
using NorsaVex.ImportExport.FileExport;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.Modbus;
using NorsaVex.ImportExport.OpcClientModule;
using NorsaVex.ImportExport.Server;
using Xunit;
using static NorsaVex.ImportExport.Tests.Dialogs;
using Excel = Microsoft.Office.Interop.Excel;

namespace NorsaVex.ImportExport.Tests
{
    [Serializable]
    public class WorkbookTestTag : MeasurementTag
    {
        /// <summary>
        /// Unit is written in GetObjectData and read back in the deserialization constructor under
        /// the same key "Unit"; both names have to match.
        /// </summary>
        public string Unit = "mm";

        public WorkbookTestTag()
        {
            // A single int-typed Address identifier with the value "1", which the sheet shows in
            // the first tag row.
            Input = new InputTag { Identifiers = new[] { new Identifier { IdName = "Address", IdType = typeof(int), IdValue = "1" } } };
        }

        protected WorkbookTestTag(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Unit = info.GetString("Unit");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Unit", Unit);
        }

        /// <summary>
        /// Gives names such as "tag 1"; Equals compares clients through these names.
        /// </summary>
        public override string GetNodeName() { return "tag " + Input.Identifiers[0].IdValue; }
        public override bool IsProtected() { return false; }
    }

    [Serializable]
    public class WorkbookTestClient : ImportClient
    {
        /// <summary>
        /// Static because RunCommand is static. A test reads it before and after following the
        /// hyperlink.
        /// </summary>
        public static int CommandsRun;

        public WorkbookTestClient() { }

        protected WorkbookTestClient(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The CallBack is RunCommand, so running the command only increments CommandsRun.
        /// </summary>
        public ClientCommand Reload { get; set; } = new ClientCommand { IdName = "Reload", IdType = typeof(ClientCommand), CommandText = "reload", CallBack = RunCommand };
        public override MeasurementTag GetMeasurementObject() { return new WorkbookTestTag(); }
        public override MeasurementTag GetMeasurementObject(int index) { return Tags[index]; }
        public override string InfoKey { get { return Name; } }
        [GuiHidden]
        public override YesNoType IncludeTagsOnSheet { get; set; }

        public override Identifier CreateIdentifier(PropertyInfo propertyInfo)
        {
            // For the Reload property, the client's own ClientCommand instance is returned, so its
            // CallBack stays attached; every other property uses the base identifier.
            return propertyInfo.Name == "Reload" ? Reload : base.CreateIdentifier(propertyInfo);
        }

        private static Identifier RunCommand(object value, ImportClient client, MeasurementTag tag, Identifier id, int winHnd)
        {
            CommandsRun++;
            return id;
        }

        /// <summary>
        /// Two clients are equal when Name, UpdateRate and the ordered node names of their tags
        /// match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as WorkbookTestClient;
            return other != null && other.Name == Name && other.UpdateRate == UpdateRate
                && other.Tags.Select(t => t.GetNodeName()).SequenceEqual(Tags.Select(t => t.GetNodeName()));
        }

        /// <summary>
        /// A constant hash is consistent with Equals, since equal clients always hash alike.
        /// </summary>
        public override int GetHashCode() { return 0; }
    }

    /// <summary>A tag with no input and two outputs, and the client whose tags these are.</summary>
    public class WorkbookOutputTag : WorkbookTestTag
    {
        public WorkbookOutputTag()
        {
            // With Input set to null, the base GetNodeName, which reads Input, cannot be used; the
            // override below takes the first output, "Speed".
            Input = null;
            Output = new OutputTag { Identifiers = new[] {
                new Identifier { IdName = "NodeName", IdType = typeof(string), IdValue = "Speed" },
                new Identifier { IdName = "SetupNumber", IdType = typeof(int), IdValue = "1" } } };
        }

        public override string GetNodeName() { return Output.Identifiers[0].IdValue; }
    }

    public class WorkbookOutputClient : WorkbookTestClient
    {
        public override MeasurementTag GetMeasurementObject() { return new WorkbookOutputTag(); }
    }

    public class WorkbookTestNode : ImportNode
    {
        public WorkbookTestNode(ImportClient client) : base(client.Name, client) { }
        public override bool IsMeasNode { get { return false; } }
        public override MeasurementTag MeasNode { get { return null; } }
        public override string FilterKey { get { return Text; } }
    }

    /// <summary>An import plugin whose clients must have a positive update rate.</summary>
    public class WorkbookTestImporter : IImportExportPlugin, IImportService
    {
        /// <summary>
        /// Shared across the test run and incremented before use, so the names run client1, client2
        /// and so on, and never repeat in the shared workbook.
        /// </summary>
        private static int created;
        /// <summary>
        /// The client made most recently; GetClentObject hands it back.
        /// </summary>
        private ImportClient current;

        public string PluginName { get { return "Workbook test import"; } }
        public string PluginType { get { return "Import"; } }
        public IPluginHost PluginHost { get; set; }
        public void OnLoad() { }
        public void OnUnLoad() { }

        public ImportClient GetClentObject() { return current; }

        public ImportClient CreateNewInstance()
        {
            // Update rate 10 passes Validate. IncludeTagsOnSheet is No, and the client has one
            // WorkbookTestTag.
            current = new WorkbookTestClient
            {
                Name = "client" + ++created, RequiredImportType = GetType(), UpdateRate = 10, IncludeTagsOnSheet = YesNoType.No,
                Tags = new MeasurementTag[] { new WorkbookTestTag() }
            };
            return current;
        }

        public ImportClient Copy(ImportClient client) { return null; }
        public void CopyFilter(ImportNode node) { }
        public ImportClient GetFilterSettings(ImportNode node) { return null; }
        public ImportNode GetClientHierachi(ImportClient client) { return new WorkbookTestNode(client); }

        public List<string> Validate(List<ImportClient> importers)
        {
            // Each client with an update rate of 0 or less gives one message, for example
            // "client3: UpdateRate must be positive".
            return importers.Where(c => c.UpdateRate <= 0).Select(c => c.Name + ": UpdateRate must be positive").ToList();
        }

        public bool Initialize(ImportExportDefinition io, bool startServer) { return true; }
        public Type[] GetImplementationTypes() { return new Type[0]; }
        public List<MenuItem> ContextMenu(ImportNode node) { return new List<MenuItem>(); }
        public void Cleanup(ImportClient client) { }

        public ImportNode OnClientRename(ImportClient client, string newname)
        {
            // The name is set first, so the returned node, whose text is the client name, carries
            // the new name.
            client.Name = newname;
            return GetClientHierachi(client);
        }

        public void Start() { }
        public void Stop() { }
        public event DataHandler DataChangedCallback;
        public event AlarmStateHandler AlarmStateChangedCallback;
        public event ConnectEventHandler ConnectionChanged;
        public event DatoObjectHandler ObjectChangedCallback;
        public bool IsInitialised() { return true; }
        public bool IsRunning() { return false; }
    }

    /// <summary>
    /// The workbook opens once per test run (its host items are static), so these tests run one
    /// after another on the same workbook and each makes the clients it needs.
    /// </summary>
    public class WorkbookTests
    {
        /// <summary>
        /// The Lazy opens the workbook and Excel on the first read of Value and reuses them
        /// afterwards. Tests therefore read workbook.Value before touching the GUI.
        /// </summary>
        private static readonly Lazy<WorkbookBase> workbook = new Lazy<WorkbookBase>(
            () => ExcelHost.Program.Open(typeof(MainGuiHandler).Assembly, new Excel.Application()));

        private static MainGuiHandler Gui { get { return MainGuiHandler.Instance; } }

        private static TreeNode TopNode
        {
            get { return Gui.GetImportNode("Import Clients"); }
        }

        private static WorkbookTestClient NewClient()
        {
            // With no answer callback, the client is created without a dialog answer.
            var node = NewNodeOf<WorkbookTestImporter>(null);
            Gui.UpdateSingleSheet(node);
            return (WorkbookTestClient)node.Client;
        }

        /// <summary>A client of the plugin T made through the Overview, its dialog given to answer.</summary>
        private static ImportNode NewNodeOf<T>(Func<Form, bool> answer)
        {
            Assert.NotNull(workbook.Value);
            // Creates a client of the first import plugin of type T; the answer callback handles
            // the dialogs opened meanwhile.
            AnsweringDialogs(() => Gui.CreateNewClient(Gui.ImportPlugins.First(p => p is T)), answer);
            // The new node is taken as the last child of the import tree.
            return TopNode.Nodes.Cast<ImportNode>().Last();
        }

        /// <summary>The client's sheet with its tag rows, which it shows when IncludeTagsOnSheet is No.</summary>
        private static Excel.Worksheet SheetWithTagRows(ImportNode node)
        {
            Gui.UpdateSingleSheet(node);
            // IncludeTagsOnSheet is switched to No through an edit; the following update draws the
            // tag rows.
            Edit(ValueCell(workbook.Value.Worksheets[node.Client.Name], "IncludeTagsOnSheet"), "No");
            Gui.UpdateSingleSheet(node);
            // The sheet is looked up by name after the second update.
            return workbook.Value.Worksheets[node.Client.Name];
        }

        private static ImportNode NodeOf(ImportClient client)
        {
            return TopNode.Nodes.Cast<ImportNode>().Single(n => n.Client == client);
        }

        /// <summary>The value cell right of the cell that shows label.</summary>
        private static Excel.Range ValueCell(Excel.Worksheet sheet, string label)
        {
            // UsedCells keys each value by a (row, column) tuple. First throws if no cell shows
            // the label, and the static Equals copes with empty cells. A label at (5, 2) gives the
            // value cell (5, 3).
            var cell = sheet.UsedCells().First(u => Equals(u.Value.Value, label)).Key;
            return sheet.Cells[cell.Item1, cell.Item2 + 1];
        }

        /// <summary>The first tag's cell under the column header.</summary>
        private static Excel.Range FirstTagCell(Excel.Worksheet sheet, string header)
        {
            // Single needs exactly one cell with this header; the first tag sits one row below it.
            var cell = sheet.UsedCells().Single(u => Equals(u.Value.Value, header)).Key;
            return sheet.Cells[cell.Item1 + 1, cell.Item2];
        }

        private static void Edit(Excel.Range cell, object value)
        {
            cell.Value2 = value;
            // The sheet's change handler is called with the written range, so the edit reaches the
            // client as a typed edit would.
            cell.Worksheet.OnChange(cell);
        }

        [Fact]
        public void StartLoadsThePluginsAndShowsTheOverviewTree()
        {
            Assert.NotNull(workbook.Value);
            Assert.Contains(Gui.ImportPlugins, p => p is WorkbookTestImporter);
            Assert.Contains(Gui.ExportPlugins, p => p is FileExporter);
            Assert.Equal("Import Clients", TopNode.Text);
            // The overview sheet hosts the import tree view as one of its controls.
            Assert.Contains(TopNode.TreeView, ((WorksheetBase)workbook.Value.Worksheets["Overview"]).Controls);
        }

        [Fact]
        public void NewClientGetsANodeAndASheetWhoseEditsAndCommandsReachIt()
        {
            WorkbookTestClient other = NewClient();
            WorkbookTestClient client = NewClient();
            // The Worksheets indexer throws ArgumentException for a missing name: neither new
            // client has a sheet until ShowClient.
            Assert.Throws<ArgumentException>(() => workbook.Value.Worksheets[other.Name]);
            Gui.ShowClient(NodeOf(other));
            Assert.Throws<ArgumentException>(() => workbook.Value.Worksheets[client.Name]);
            Gui.ShowClient(NodeOf(client));
            Excel.Worksheet sheet = workbook.Value.Worksheets[client.Name];
            // ShowClient adds the sheet and makes it the active one; cell (3, 3) shows the client
            // name.
            Assert.Same(sheet, workbook.Value.ActiveSheet);
            Assert.Equal(client.Name, sheet.Cells[3, 3].Value2);

            // The sheet passes a double; the client stores 25 as its update rate.
            Edit(ValueCell(sheet, "UpdateRate (Sec.)"), 25.0);
            Assert.Equal(25, client.UpdateRate);
            // Text that is not a number leaves the update rate at 25.
            Edit(ValueCell(sheet, "UpdateRate (Sec.)"), "not a number");
            Assert.Equal(25, client.UpdateRate);

            Excel.Range address = FirstTagCell(sheet, "Address");
            Assert.Equal("1", address.Value2);
            // A typed 7.0 is stored in the identifier as the string "7".
            Edit(address, 7.0);
            Assert.Equal("7", client.Tags[0].Input.Identifiers[0].IdValue);

            Excel.Range reload = ValueCell(sheet, "Reload");
            int runs = WorkbookTestClient.CommandsRun;
            // The sheet has exactly one hyperlink. Following it runs the Reload command once and
            // leaves its text in the cell.
            sheet.OnFollowHyperlink(sheet.UsedCells().Single(u => u.Value.Hyperlink != null).Value.Hyperlink);
            Assert.Equal("reload", reload.Value2);
            Assert.Equal(runs + 1, WorkbookTestClient.CommandsRun);

            // With 50 tags on the client, PrintAllSheets sets the page setup to one page tall.
            client.Tags = Enumerable.Range(0, 50).Select(i => new WorkbookTestTag()).ToArray();
            Gui.PrintAllSheets();
            Assert.Equal(1, sheet.PageSetup.FitToPagesTall);
        }

        [Fact]
        public void TagRowWithoutInputShowsEachOutputUnderItsHeader()
        {
            Assert.NotNull(workbook.Value);
            IImportService importer = Gui.ImportPlugins.First(p => p is WorkbookTestImporter);
            var client = new WorkbookOutputClient
            {
                Name = "outputs", RequiredImportType = importer.GetType(), UpdateRate = 10, IncludeTagsOnSheet = YesNoType.No,
                Tags = new MeasurementTag[] { new WorkbookOutputTag() }
            };
            // The client is handed straight to the plugin's setup handler instead of going through
            // the Overview; that alone gives it the "outputs" sheet.
            Gui.SetupHandler[importer].UpdateConfiguration(client);
            Excel.Worksheet sheet = workbook.Value.Worksheets["outputs"];
            Assert.Equal("Speed", FirstTagCell(sheet, "NodeName").Value2);
            Assert.Equal("1", FirstTagCell(sheet, "SetupNumber").Value2);
            // Removed at the end so the shared workbook loses the client again.
            Gui.SetupHandler[importer].RemoveImportClient(client);
        }

        /// <summary>Chooses the file exporter and sets its save path on its sheet.</summary>
        private static void ChooseFileExporter(string savePath)
        {
            // The index is the FileExporter's position in ExportPlugins, and its sheet is named
            // "FileExporter".
            Gui.CreateNewExportClient(Gui.ExportPlugins.FindIndex(p => p is FileExporter));
            Edit(ValueCell(workbook.Value.Worksheets["FileExporter"], "Save Path for Export files"), savePath);
        }

        [Fact]
        public void ExporterSheetEditsReachTheExportClient()
        {
            Assert.NotNull(workbook.Value);
            // Without a save path the export setup fails validation and still counts as a changed
            // configuration.
            ChooseFileExporter(null);
            Assert.False(Gui.ExportSetupHandler.Validate());
            Assert.True(Gui.ExportSetupHandler.ConfigurationChanged());
            ChooseFileExporter("/tmp/out");
            Assert.True(Gui.ExportSetupHandler.Validate());
        }

        [Fact]
        public void ValidationErrorsAreListedInShowErrors()
        {
            WorkbookTestClient client = NewClient();
            // An update rate of 0 breaks the rule of WorkbookTestImporter.Validate.
            Edit(ValueCell(workbook.Value.Worksheets[client.Name], "UpdateRate (Sec.)"), 0.0);
            Gui.PreValidate();
            // PreValidate opens a ShowErrors form; the newest one is taken, and its first control
            // is the list of messages.
            ShowErrors errors = Application.OpenForms.OfType<ShowErrors>().Last();
            Assert.Contains(client.Name + ": UpdateRate must be positive", ((ListBox)errors.Controls[0]).Items.Cast<string>());
            errors.Close();
            // The client is deleted so later tests on the shared workbook do not see its error.
            Gui.DeleteClient(NodeOf(client));
        }

        [Fact]
        public void SavedConfigurationLoadsEqualAndRebuildsTheTree()
        {
            WorkbookTestClient client = NewClient();
            Edit(ValueCell(workbook.Value.Worksheets[client.Name], "UpdateRate (Sec.)"), 20.0);
            // A GUID-named folder keeps this run's files apart.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            ChooseFileExporter(Path.Combine(folder, "out"));
            Gui.ConfigFile = Path.Combine(folder, "first.cxport");
            AnsweringDialogs(Gui.SaveConfiguration);
            // After saving, the configuration counts as unchanged.
            Assert.False(Gui.ConfigChanged());

            var first = (ImportExportDefinition)ClientSetup.LoadBinaryDocument(Path.Combine(folder, "first.cxport"));
            Gui.SetConfiguration(first);
            // Loading rebuilds the tree with one node per importer, in the file's order.
            Assert.Equal(first.Importers.Select(c => c.Name), TopNode.Nodes.Cast<ImportNode>().Select(n => n.Client.Name));
            Assert.Contains(first.Importers, c => c.Name == client.Name && c.UpdateRate == 20);
            Gui.ConfigFile = Path.Combine(folder, "second.cxport");
            AnsweringDialogs(Gui.SaveConfiguration);
            // Saving the loaded definition again gives a file whose definition equals the first
            // one.
            Assert.True(first.Equals(ClientSetup.LoadBinaryDocument(Path.Combine(folder, "second.cxport"))));

            // A file without an exporter, loaded while an unfinished exporter is chosen.
            ChooseFileExporter(null);
            var withoutExporter = (ImportExportDefinition)ClientSetup.LoadBinaryDocument(Path.Combine(folder, "second.cxport"));
            withoutExporter.Exporter = null;
            Gui.SetConfiguration(withoutExporter);
            // The file has no exporter, so the export choice box shows nothing selected.
            Assert.Equal(-1, ((WorksheetBase)workbook.Value.Worksheets["Overview"]).Controls.OfType<ComboBox>().Single(c => c.Name == "exportChoice").SelectedIndex);
            AnsweringDialogs(Gui.PreValidate);
            Gui.UpdateSingleSheet(TopNode.Nodes.Cast<ImportNode>().Single(n => n.Client.Name == client.Name));
            Edit(ValueCell(workbook.Value.Worksheets[client.Name], "UpdateRate (Sec.)"), 30.0);
            // An edit after loading marks the configuration as changed again.
            Assert.True(Gui.ConfigChanged());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ClientOfTheOpcPluginIsMadeEditedValidatedSavedAndRunByTheServer()
        {
            ImportNode node = NewNodeOf<OpcdaPlugin>(form =>
            {
                // Any other form gets false. The OPC dialog is browsed and confirmed.
                if (!(form is OPCDialog)) return false;
                Control<Button>(form, "browseOPC").PerformClick();
                Control<Button>(form, "okbutton").PerformClick();
                return true;
            });
            var client = (OpcDaClient)node.Client;
            Gui.ContextMenuItems(node).Single(m => m.Text == "Browse...").PerformClick();
            // The NodeFilter dialog opened by the menu item is confirmed with OK.
            AnsweringDialogs(() => Gui.ContextMenuItems(node).Single(m => m.Text == "Create new NodeFilter").PerformClick(), form =>
            {
                if (!(form is NodeFilter)) return false;
                Control<Button>(form, "OK").PerformClick();
                return true;
            });
            Excel.Worksheet sheet = SheetWithTagRows(node);
            Edit(ValueCell(sheet, "UpdateRate (Sec.)"), 2.0);
            Assert.Equal(2, client.UpdateRate);
            // The browse gave the first tag the item Plant.Line1.Speed.
            Assert.Equal("Plant.Line1.Speed", FirstTagCell(sheet, "OPC-Tag").Value2);
            // NodeName Speed1 with setup number 1 appears in the exported text as ";Speed1/1;".
            Edit(FirstTagCell(sheet, "NodeName"), "Speed1");
            Edit(FirstTagCell(sheet, "SetupNumber"), 1.0);

            Gui.PreValidate();
            // A missing RemoteHostName is listed, yet the configuration is still saved below.
            Assert.Contains("OPC: RemoteHostName is missing !", ((ListBox)Application.OpenForms.OfType<ShowErrors>().Last().Controls[0]).Items.Cast<string>());
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            ChooseFileExporter(Path.Combine(folder, "out"));
            Gui.ConfigFile = Path.Combine(folder, "opc.cxport");
            AnsweringDialogs(Gui.SaveConfiguration);
            // ToList copies the open forms first, because closing them changes
            // Application.OpenForms during the loop.
            foreach (ShowErrors errors in Application.OpenForms.OfType<ShowErrors>().ToList()) errors.Close();

            var server = new CompassExportServer(Path.Combine(folder, "opc.cxport"));
            server.Start();
            string text = string.Empty;
            // Reads every file in the output folder, every 100 ms for at most about 15 s, until
            // ";Speed1/1;" appears.
            for (int i = 0; i < 150 && !text.Contains(";Speed1/1;"); i++, Thread.Sleep(100))
                if (Directory.Exists(Path.Combine(folder, "out")))
                    text = string.Concat(Directory.GetFiles(Path.Combine(folder, "out")).Select(File.ReadAllText));
            server.Stop();
            Assert.Contains(";Speed1/1;", text);
            Gui.DeleteClient(node);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ScalingTypedIntoAModbusTagRowReachesTheTag()
        {
            ImportNode node = NewNodeOf<ModbusPlugin>(form =>
            {
                // Fills the device name and IP and closes with OK; every form gets true.
                form.Controls.Find("deviceName", true)[0].Text = "Scaled";
                form.Controls.Find("ip", true)[0].Text = "127.0.0.1";
                form.DialogResult = DialogResult.OK;
                return true;
            });
            var client = (ModbusClient)node.Client;
            client.Tags = ModbusTests.PumpTags();
            Excel.Worksheet sheet = SheetWithTagRows(node);
            var tag = (ModbusMeasurementTag)client.Tags[0];
            // RangeHigh 100 and RangeLow -5 reach the tag as nullable doubles.
            Edit(FirstTagCell(sheet, "RangeHigh"), 100.0);
            Edit(FirstTagCell(sheet, "RangeLow"), -5.0);
            Assert.Equal(new double?[] { 100, -5 }, new[] { tag.RangeHigh, tag.RangeLow });
            // Clearing the cell sets RangeLow back to null.
            Edit(FirstTagCell(sheet, "RangeLow"), null);
            Assert.Null(tag.RangeLow);
            Gui.DeleteClient(node);
        }

        [Fact]
        public void RenameAndDeleteChangeTheClientsSheet()
        {
            WorkbookTestClient client = NewClient();
            string oldName = client.Name;
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cxport");
            Gui.ConfigFile = file;
            // Saving leaves the configuration unchanged, so the changed flag asserted after the
            // rename comes from the rename.
            AnsweringDialogs(Gui.SaveConfiguration);
            foreach (ShowErrors errors in Application.OpenForms.OfType<ShowErrors>().ToList()) errors.Close();
            File.Delete(file);
            // Renamed as the user does: the tree's label edit shows a box, the new name is typed into it.
            NodeOf(client).BeginEdit();
            // During label editing, the tree view shows its edit box as a child control.
            TextBox box = TopNode.TreeView.Controls.OfType<TextBox>().Single();
            Assert.True(box.Visible);
            box.Text = oldName + "x";
            // EndEdit(false) commits the typed text instead of cancelling it, which renames both
            // the node and the client.
            NodeOf(client).EndEdit(false);
            Assert.Equal(oldName + "x", NodeOf(client).Text);
            Assert.Equal(oldName + "x", client.Name);
            Assert.True(Gui.ConfigChanged());
            Excel.Worksheet sheet = workbook.Value.Worksheets[oldName + "x"];
            Assert.Equal(oldName + "x", sheet.Cells[3, 3].Value2);
            // An empty name is refused with null.
            Assert.Null(Gui.RenameClient(NodeOf(client), string.Empty));

            Gui.DeleteClient(NodeOf(client));
            // Deleting removes the sheet object from the workbook's sheets; after UpdateSheets, a
            // lookup by the old name throws.
            Assert.DoesNotContain(sheet, workbook.Value.Worksheets);
            Gui.UpdateSheets();
            Assert.Throws<ArgumentException>(() => workbook.Value.Worksheets[oldName + "x"]);
        }
    }
}
