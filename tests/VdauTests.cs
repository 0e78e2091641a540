/*
 * Drives the VDAU import plugin (PdauPlugin with PdauClient and PdauTag) against a VdauDevice
 * started from the VDAU-Demo template. xUnit creates a new instance of the class for each test, so
 * every test gets its own device and Dispose stops it afterwards. The Client helper builds a
 * client whose tags cover the whole model tree with node keys derived from the client name and
 * vector. The tests cover a server run into the file exporter, creating a new client, the filter,
 * condition and limits dialogs, copy, rename and validate, binary save and load of conditions, and
 * a live polling run. Modal dialogs are answered through WinForms timers from Dialogs, which must
 * be set before the call that opens the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorsaVex.ImporExport.Pdau;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.FileExport;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.Server;
using NorsaVex.Stubs.VdauDevice;
using Xunit;
using static NorsaVex.ImportExport.Tests.Dialogs;

namespace NorsaVex.ImportExport.Tests
{
    public class VdauTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs per test instance, so each test has its own device; Client
        /// reads its Port.
        /// </summary>
        private readonly VdauDevice device = new VdauDevice(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "ObjConfigDir", "MonitoringTemplates", "VDAU-Demo", "VDAU-Demo.xml"));

        public void Dispose()
        {
            // MismatchAlarmsConditionGatesAndRandomTestSends already stops the device itself, so
            // Stop runs a second time for that test.
            device.Stop();
        }

        /// <summary>
        /// A client on the stand-in unit with the shipped model and every measurement of its tree
        /// mapped to the node key "127.0.0.1/name/vector/3/1".
        /// </summary>
        private PdauClient Client(string name)
        {
            // SearchforPdauFiles must find exactly one setup file, or Single throws; UpdateRate 10
            // is the lowest rate Validate accepts.
            var client = new PdauClient
            {
                Name = name, IP = "127.0.0.1", Port = device.Port, UpdateRate = 10, AlarmNode = "Plant",
                Input = InputType.HttpRequest, ObjectModel = PdauObjects.Instance.SearchforPdauFiles().Single(),
                PDauModelId = "4711", PDauDate = "240307"
            };
            var tags = new List<MeasurementTag>();
            // The tree has two levels: channels, then their outputs, each output node carrying a
            // PdauTag.
            foreach (PdauTreeNode channel in PdauObjects.Instance.GetNewHierachi(client).Nodes)
                foreach (PdauTreeNode output in channel.Nodes)
                {
                    var tag = (PdauTag)output.Tag;
                    // Setting both identifiers maps the tag;
                    // CopyRenameAndValidateKeepNamesAndKeysApart clears both to unmap tags.
                    tag.Output.Identifiers[0].IdValue = channel.Text;
                    tag.Output.Identifiers[1].IdValue = "1";
                    tag.NodeKey = string.Format("127.0.0.1/{0}/{1}/3/1", name, tag.PdauVector);
                    tags.Add(tag);
                }
            client.Tags = tags.ToArray();
            return client;
        }

        private static PdauTag TagOf(PdauClient client, int vector)
        {
            // First throws when no tag carries the vector.
            return client.Tags.Cast<PdauTag>().First(t => t.PdauVector == vector);
        }

        /// <summary>
        /// A saved configuration of one client whose first velocity is gated on a speed range the
        /// unit is outside of and of one client without tags yet, run by the server into the file
        /// exporter.
        /// </summary>
        [Fact]
        public void ServerExportsTheUnitsValuesIntoTheFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var exporter = (FileExportClient)new FileExporter().CreateNewInstance();
            exporter.SavePath = dir;
            var client = Client("VDAU server");
            // Tag 1 is gated on shaft speed (vector 3) between 0 and 10; the export below expects
            // "invalid" for vector 1 because the speed lies outside that range.
            TagOf(client, 1).Condition = new[] { new ConditionParameter { Name = "Stopped", Channel = "Shaft", Measurement = "Speed", Vector = 3, RangeLow = 0, RangeHigh = 10 } };
            // A tag without NodeKey is not exported, which the DoesNotContain check below
            // confirms.
            TagOf(client, 2).NodeKey = null;
            client.UpdateTags(client.Tags);
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cxport");
            // The second client has no tags; the run must still export the first client's values.
            ClientSetup.SaveBinaryDocument(new ImportExportDefinition { VersionId = "1", Exporter = exporter, Importers = new List<ImportClient> { client, new PdauClient { Name = "VDAU untagged" } } }, file);

            // The marker is the shaft speed handle's end followed by the separator, so the wait
            // ends once speed has been written.
            string text = ServerRun.ExportedText(file, dir, "/3/3/1;");
            Directory.Delete(dir, true);
            File.Delete(file);

            Assert.Contains(";127.0.0.1/VDAU server/1/3/1;invalid", text);
            Assert.DoesNotContain("/VDAU server/2/", text);
            Assert.Matches(";127.0.0.1/VDAU server/3/3/1;30\\.\\d", text);
        }

        [Fact]
        public void NewClientGetsTheChosenSetupFileAndItsTree()
        {
            var plugin = new PdauPlugin();
            // A template folder that also holds a file that is not well-formed.
            string broken = Path.Combine(new ResourcePaths().MonitoringTemplateDirectory, "Broken");
            // The broken template sits beside VDAU-Demo during creation, and the finally block
            // removes it even if creation throws.
            Directory.CreateDirectory(broken);
            File.WriteAllText(Path.Combine(broken, "Broken.xml"), "<DDAUSetup>");
            // CreateNewInstance shows PdauDialog modally and blocks, so the timer is armed first
            // and accepts the dialog's default choice from inside the modal loop.
            WhenShown<PdauDialog>(dialog => dialog.AcceptButton.PerformClick());
            PdauClient client;
            try { client = (PdauClient)plugin.CreateNewInstance(); }
            finally { Directory.Delete(broken, true); }

            Assert.Equal("VDAU-Demo", client.PDauMeasurementsetupName);
            Assert.Equal("4711", client.PDauModelId);
            Assert.Equal("240307", client.PDauDate);
            plugin.GetClientHierachi(client);
            // The hierarchy is built twice and only the second result is checked, so a repeated
            // call must give the same tree.
            var root = plugin.GetClientHierachi(client);
            Assert.Equal(new[] { "Bearing 1", "Bearing 2", "Shaft" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            var vectors = root.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<PdauTreeNode>()).Select(n => n.Vector);
            // Tree order: Bearing 1 holds 1001 and 1, Bearing 2 holds 1002 and 2, and Shaft holds
            // 3.
            Assert.Equal(new[] { 1001, 1, 1002, 2, 3 }, vectors);
            Assert.Equal(0.1, ((PdauTag)root.Nodes[0].Nodes[1].Tag).DeadBand, 5);
            plugin.Cleanup(client);
        }

        [Fact]
        public void FilterConditionAndLimitsAreSetThroughTheirDialogs()
        {
            var plugin = new PdauPlugin();
            var client = Client("VDAU dialogs");
            // With Tags cleared, creating the node filter is what fills them again.
            client.Tags = null;
            var root = (PdauTreeNode)plugin.GetClientHierachi(client);
            new TreeView().Nodes.Add(root);
            // The filter dialog returns OK with its selection untouched, which leaves the filter
            // key at the client name and all five tags.
            WhenShown<NodeFilter>(filter => filter.DialogResult = DialogResult.OK);
            plugin.ContextMenu(root).Single(m => m.Text == "Create new NodeFilter").PerformClick();
            Assert.Equal("VDAU dialogs", client.FilterKey);
            Assert.Equal(5, client.Tags.Length);

            var tag = TagOf(client, 1);
            WhenShown<ConditionDialog>(dialog =>
            {
                dialog.ConditionName = "Running";
                dialog.Channel = "Shaft";
                dialog.Measurement = "Speed";
                dialog.RangeLow = "20";
                dialog.RangeHigh = "40";
                dialog.AcceptButton.PerformClick();
            });
            // Passing "-" as the current value opens an empty ConditionDialog; the returned
            // command carries the chosen name.
            var command = tag.Condition1Command.CallBack("-", client, tag, tag.Condition1Command, 0);
            Assert.Equal("Running", command.IdValue);
            var condition = tag.Condition.Single();
            // The vector is derived from channel Shaft and measurement Speed, and the range
            // strings are parsed to floats, so "40" becomes 40f.
            Assert.Equal(3, condition.Vector);
            Assert.Equal(40f, condition.RangeHigh);
            Assert.Same(condition, GlobalCondition.Instance.Get(client).Single());
            // The named condition chosen for a second tag and edited there changes for both tags.
            var second = TagOf(client, 2);
            WhenShown<ConditionDialog>(dialog =>
            {
                dialog.RangeHigh = "10";
                dialog.AcceptButton.PerformClick();
            });
            // Passing the existing name "Running" opens the dialog on the shared condition, so
            // changing RangeHigh to 10 edits the object that both tags hold.
            second.Condition1Command.CallBack("Running", client, second, second.Condition1Command, 0);
            Assert.Same(condition, second.Condition.Single());
            Assert.Equal(10f, condition.RangeHigh);
            // A condition saved with no channel and empty ranges has no vector and no bounds.
            var third = TagOf(client, 3);
            // The answer callback gives ConditionDialog only a name and returns false, so its
            // AcceptButton is clicked; any other form is closed and true is returned.
            AnsweringDialogs(() => third.Condition1Command.CallBack("-", client, third, third.Condition1Command, 0), form =>
            {
                var dialog = form as ConditionDialog;
                if (dialog == null) form.Close(); else dialog.ConditionName = "Stopped";
                return dialog == null;
            });
            Assert.Equal(0, third.Condition.Single().Vector);
            Assert.True(float.IsNaN(third.Condition.Single().RangeLow) && float.IsNaN(third.Condition.Single().RangeHigh));

            // The limits form stays open after CallBack returns, so it is found among the open
            // forms.
            tag.LimitsCommand.CallBack(null, client, tag, tag.LimitsCommand, 4711);
            var limits = Application.OpenForms.OfType<ShowSetup>().Single();
            Assert.True(limits.Visible);
            Assert.Equal("?", limits.DangerH);
            // Closing it keeps OfType<ShowSetup>().Single() in later tests from seeing a leftover
            // form.
            limits.Close();
            plugin.Cleanup(client);
        }

        [Fact]
        public void CopyRenameAndValidateKeepNamesAndKeysApart()
        {
            var plugin = new PdauPlugin();
            var client = Client("Bearing");
            ((IImportService)plugin).Initialize(new ImportExportDefinition { Importers = new List<ImportClient> { client } }, false);
            client.FilterKey = "Bearing";
            // Filter paths start with the client name; Copy rewrites that prefix for the copy and
            // leaves the original's filter as it was.
            client.NodeFilter = new List<string> { "Bearing/Bearing 1/1" };
            client.RetryRequest = YesNoType.No;
            var copy = (PdauClient)plugin.Copy(client);
            var second = (PdauClient)plugin.Copy(client);
            Assert.Equal("Bearing_1", copy.Name);
            Assert.Equal("Bearing_2", second.Name);
            Assert.Equal("Bearing_1/Bearing 1/1", copy.NodeFilter.Single());
            Assert.Equal("Bearing/Bearing 1/1", client.NodeFilter.Single());
            Assert.Equal(YesNoType.No, copy.RetryRequest);
            var copyRoot = plugin.GetClientHierachi(copy);
            new TreeView().Nodes.Add(copyRoot);
            WhenShown<NodeFilter>(filter => filter.DialogResult = DialogResult.OK);
            // Editing with OK keeps the copied filter "Bearing_1/Bearing 1/1", so only the vector
            // 1 tag stays.
            plugin.ContextMenu(copyRoot).Single(m => m.Text == "Edit NodeFilter").PerformClick();
            Assert.Equal(new[] { 1 }, copy.Tags.Cast<PdauTag>().Select(t => t.PdauVector));

            var condition = new ConditionParameter { Name = "Running", Channel = "Shaft", Measurement = "Speed", Vector = 3, RangeLow = 0, RangeHigh = 1 };
            // The condition is registered under the copy; after the rename it must still be found
            // for the same client.
            GlobalCondition.Instance.Update(copy, new List<ConditionParameter> { condition });
            var root = (PdauTreeNode)plugin.OnClientRename(copy, "VDAU renamed");
            Assert.Equal("VDAU renamed/Bearing 1/1", copy.NodeFilter.Single());
            // A channel node's PdauIdKey is the client name, a slash and the channel text.
            Assert.Equal("VDAU renamed/Bearing 1", ((PdauTreeNode)root.Nodes[0]).PdauIdKey);
            Assert.Same(condition, GlobalCondition.Instance.Get(copy).Single());

            foreach (var unmapped in new[] { TagOf(client, 1002), TagOf(client, 2) })
                unmapped.Output.Identifiers[0].IdValue = unmapped.Output.Identifiers[1].IdValue = "";
            // The unmapped row of tag 2 that a condition's Expand adds goes; tag 2 stays.
            client.Tags = client.Tags.Concat(new[] { (PdauTag)TagOf(client, 2).Clone() }).ToArray();
            // A rate of 5 is below the minimum of 10, which produces the UpdateRate message.
            client.UpdateRate = 5;
            // The two clients get different remote host names, so Validate names the second
            // client, now "VDAU renamed".
            client.RemoteHostName = "cvm-a";
            copy.RemoteHostName = "cvm-b";
            var problems = plugin.Validate(new List<ImportClient> { client, copy });
            Assert.Contains("RemoteHostName must be the same for all Vdau import clients: VDAU renamed is different.", problems);
            Assert.Contains("VDAU: RemoteDatabaseName is missing !", problems);
            Assert.Contains("VDAU: UpdateRate must be min. 10 Sec. (Bearing)!", problems);
            // Problems are reported per tag line, and the first line must not be flagged.
            Assert.Contains("VDAU: Error(s) in Tag (Bearing) line 2 !", problems);
            Assert.DoesNotContain("VDAU: Error(s) in Tag (Bearing) line 1 !", problems);
            Assert.Equal(5, client.Tags.Length);
            // The copy holding Bearing_1 was renamed, so that name is free again; Bearing_2
            // becomes free only after Cleanup of the second copy.
            Assert.Equal("Bearing_1", plugin.Copy(client).Name);
            plugin.Cleanup(second);
            Assert.Equal("Bearing_2", plugin.Copy(client).Name);
            plugin.OnClientRename(client, "Main");
            Assert.Equal("Main/Bearing 1/1", client.NodeFilter.Single());
            // The rename of "Bearing" leaves the renamed copy's "Bearing 1" node, its filter root.
            copy.FilterKey = "VDAU renamed/Bearing 1";
            new TreeView().Nodes.Add(root);
            WhenShown<NodeFilter>(filter => filter.DialogResult = DialogResult.OK);
            plugin.ContextMenu(root).Single(m => m.Text == "Edit NodeFilter").PerformClick();
            Assert.Equal(copy.FilterKey, copy.FilterNode.PdauIdKey);
        }

        [Fact]
        public void SavedConfigurationWithConditionsLoadsAgain()
        {
            var client = Client("VDAU saved");
            var tag = TagOf(client, 1);
            tag.Condition = new[] { new ConditionParameter { Name = "Running", Channel = "Shaft", Measurement = "Speed", Vector = 3, RangeLow = 0, RangeHigh = 10 } };
            // The command's value names the condition set on the tag above.
            tag.Condition1Command.IdValue = "Running";
            // OnDeserialization rebuilds the command's IdType as an enum in a dynamic assembly
            // from the conditions, which the next check confirms.
            client.OnDeserialization(null);
            Assert.True(tag.Condition1Command.IdType.Assembly.IsDynamic);
            string file = Path.GetTempFileName();
            ClientSetup.SaveBinaryDocument(new ImportExportDefinition { VersionId = "1", Importers = new List<ImportClient> { client } }, file);

            var loaded = (ImportExportDefinition)ClientSetup.LoadBinaryDocument(file);
            File.Delete(file);
            var loadedClient = (PdauClient)loaded.Importers.Single();
            var loadedTag = TagOf(loadedClient, 1);
            Assert.Equal("Running", loadedTag.Condition1Command.IdValue);
            // After loading, the enum names are the condition names followed by "-".
            Assert.Equal(Enum.GetNames(loadedTag.Condition1Command.IdType), new[] { "Running", "-" });
            Assert.NotNull(loadedTag.Condition1Command.CallBack);
            Assert.Equal(10f, loadedTag.Condition.Single().RangeHigh);
            Assert.Equal("VDAU-Demo", loadedClient.ObjectModel.ObjectModelName.Value);
            Assert.Equal(5, loadedClient.Tags.Length);
        }

        /// <summary>
        /// One run of three clients on the unit: one whose model id differs (polled each second and
        /// reported disconnected once the unit stops answering), one whose second
        /// velocity is gated on a speed range the unit is in (a range it is outside of is
        /// ServerExportsTheUnitsValuesIntoTheFile's) and on a sensor that is OK, and one sending
        /// random test values.
        /// </summary>
        [Fact]
        public void MismatchAlarmsConditionGatesAndRandomTestSends()
        {
            var mismatch = Client("VDAU mismatch");
            // A model id that differs from the one in the setup file makes the device report a
            // mismatch.
            mismatch.PDauModelId = "1234";
            mismatch.UpdateRate = 1;
            var gated = Client("VDAU gated");
            // The sensor condition's vector is looked up in the model with GetVector rather than
            // written as a number.
            TagOf(gated, 2).Condition = new[] { new ConditionParameter { Name = "Running", Channel = "Shaft", Measurement = "Speed", Vector = 3, RangeLow = 20, RangeHigh = 40 },
                new ConditionParameter { Name = "Bearing OK", Channel = "Bearing 1", Measurement = "Sensor OK", Vector = PdauObjects.Instance.GetVector(gated.ObjectModel, "Bearing 1", "Sensor OK"), RangeLow = 1, RangeHigh = 3 } };
            var random = Client("VDAU random");
            // The RandomTest client sends values through DataChangedCallback with handles such as
            // "Shaft/1", each at least 0 and below 1.
            random.Input = InputType.RandomTest;
            var objects = new List<DataObjectItem>();
            var scalars = new List<ScalarDataItem>();
            var states = new List<string>();
            IImportService plugin = new PdauPlugin();
            // The plugin raises its events on its own threads, so each handler locks the list it
            // adds to.
            plugin.ConnectionChanged += (server, node, state) => { lock (states) states.Add(server + " " + state); };
            plugin.ObjectChangedCallback += items => { lock (objects) objects.AddRange(items); };
            plugin.DataChangedCallback += items => { lock (scalars) scalars.AddRange(items); };
            // Passing true starts polling for all three clients.
            plugin.Initialize(new ImportExportDefinition { Importers = new List<ImportClient> { mismatch, gated, random } }, true);
            // The first poll of each client comes 5 s after the start.
            var deadline = DateTime.Now.AddSeconds(30);
            // The wait ends after the 30 s deadline, or once two alarm items, two OK items, one
            // scalar and the mismatch client's Connected state have all arrived.
            while (DateTime.Now < deadline && (objects.Count(o => o.Value is GenericAlarmItem) < 2 || objects.Count(o => o.Value is CompassBackend.OkValueItem) < 2 || scalars.Count == 0 || !states.Contains("VDAU mismatch Connected")))
                Thread.Sleep(200);
            // With the device stopped the mismatch client stops getting answers, and the second
            // wait, under the same deadline, looks for its Disconnected state.
            device.Stop();
            while (DateTime.Now < deadline && !states.Contains("VDAU mismatch Disconnected"))
                Thread.Sleep(200);
            // Stopping the plugin before the checks keeps the lists from growing, and the reads
            // still lock them.
            plugin.Stop();

            lock (objects)
            {
                var alarms = objects.Select(o => o.Value).OfType<GenericAlarmItem>().ToList();
                Assert.Contains(alarms, a => a.AlrmSetEnum.Equals(AlarmSetEnum.ALASET));
                Assert.Contains(alarms, a => a.AlrmSetEnum.Equals(AlarmSetEnum.ALACLEAR));
                // Only the last scalar per handle is kept, so the range check uses the newest
                // speed-gated value.
                var values = objects.Where(o => o.Value is ScalarDataItem).GroupBy(o => o.ClientHandle).ToDictionary(g => g.Key, g => ((ScalarDataItem)g.Last().Value).Value);
                // Only handles 1, 2 and 3 of the gated client carry scalar objects, compared as
                // sorted strings.
                Assert.Equal(new[] { 1, 2, 3 }.Select(v => "127.0.0.1/VDAU gated/" + v + "/3/1"), values.Keys.OrderBy(k => k));
                // Both gates on vector 2 hold (speed between 20 and 40, sensor OK between 1 and
                // 3), so its value is sent and must lie between 20 and 21.
                Assert.InRange(values["127.0.0.1/VDAU gated/2/3/1"], 20, 21);
                var sensors = objects.Select(o => o.Value).OfType<CompassBackend.OkValueItem>().ToList();
                // Sensor 1001 must report OK and 1002 must report not OK.
                Assert.Contains(sensors, s => s.ClientHandle == "127.0.0.1/VDAU gated/1001/3/1" && s.Ok);
                Assert.Contains(sensors, s => s.ClientHandle == "127.0.0.1/VDAU gated/1002/3/1" && !s.Ok);
            }
            lock (scalars)
                Assert.Contains(scalars, s => s.ClientHandle == "Shaft/1" && s.Value >= 0 && s.Value < 1);
            lock (states)
            {
                Assert.Contains("VDAU gated Connected", states);
                Assert.Contains("VDAU mismatch Disconnected", states);
            }
        }
    }
}
