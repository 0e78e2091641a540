/*
 * Tests of the Modbus import plugin and client against an in-process Device and a Compass server
 * process. They cover a full server run that reads registers into exported text, creating, copying
 * and renaming clients and their node filters through answered dialogs, exporting and importing
 * tags as CSV, data converters, reconnecting after the device goes away, and validation messages.
 * Tag builds a measurement tag from six strings: four for the input identifiers, then two for the
 * output identifiers. PumpTags gives two such tags that several tests share. WaitFor polls a
 * condition up to 300 times, 100 ms apart, about 30 seconds, and then asserts it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.FileExport;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.Modbus;
using ModbusDevice;
using InputType = NorsaVex.ImportExport.Modbus.InputType;
using WSMBT;
using Xunit;
using static NorsaVex.ImportExport.Tests.Dialogs;

namespace NorsaVex.ImportExport.Tests
{
    /// <summary>
    /// The Compass backend that the Modbus clients reach is one shared instance.
    /// </summary>
    [Collection("CompassBackend")]
    public class ModbusTests
    {
        /// <summary>
        /// Values 0 to 3 fill the input identifiers and values 4 and 5 the first two output
        /// identifiers. Passing fewer than six values throws an index error. The tag's constructor
        /// must already supply at least four input and two output identifiers.
        /// </summary>
        internal static ModbusMeasurementTag Tag(params string[] values)
        {
            var tag = new ModbusMeasurementTag();
            for (int i = 0; i < 4; i++)
                tag.Input.Identifiers[i].IdValue = values[i];
            tag.Output.Identifiers[0].IdValue = values[4];
            tag.Output.Identifiers[1].IdValue = values[5];
            return tag;
        }

        /// <summary>
        /// A holding register read as a signed value and two input registers read as a float.
        /// </summary>
        internal static MeasurementTag[] PumpTags()
        {
            return new MeasurementTag[]
                {
                    Tag("Pressure", "100", "ReadHoldingRegisters", "Bit16Signed", "Motor", "2"),
                    Tag("Speed", "7", "ReadInputRegisters", "Bit32Float", "Motor", "3")
                };
        }

        /// <summary>
        /// The condition is checked once more after the loop, so a timeout fails as an assertion
        /// instead of returning quietly.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void ServerExportsTheDevicesRegisterValuesUnderTheirCompassKeys()
        {
            var device = new Device();
            // The Pressure tag reads holding register 100 as Bit16Signed, so -5 should come out as
            // -5. Registers 7 and 8 are the pair that the Speed tag reads as Bit32Float, and the
            // asserts expect them as 12.5.
            device.HoldingRegisters[100] = -5;
            device.InputRegisters[7] = 0x4148;
            device.InputRegisters[8] = 0;
            // After Start(0), the client takes its port from device.Port rather than from a fixed
            // number.
            device.Start(0);
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cxport");
            var exporter = (FileExportClient) new FileExporter().CreateNewInstance();
            exporter.SavePath = dir;
            string text;
            string channel;
            using (var compass = new CompassServerProcess())
            {
                var tags = PumpTags();
                // Both tags map to the node "Pump 1 DE", with setup numbers 1 and 2, so their
                // values appear under channel + "1" and channel + "2".
                tags[0].Output.Identifiers[0].IdValue = tags[1].Output.Identifiers[0].IdValue = "Pump 1 DE";
                tags[0].Output.Identifiers[1].IdValue = "1";
                tags[1].Output.Identifiers[1].IdValue = "2";
                var client = new ModbusClient
                    {
                        Name = "Pump", DeviceIp = "127.0.0.1", Port = device.Port, SlaveId = 1, UpdateRate = 1,
                        AlarmNode = "Alarm", Input = InputType.Modbus, Tags = tags,
                        RemoteHostName = compass.Cvm, RemoteDatabaseName = "Demo"
                    };
                // compass.Cvm is both the client's remote host and the start of the key prefix
                // that the exported lines are matched against.
                channel = compass.Cvm + "/Demo/11/3/";
                // The exporter and the Modbus client are saved together as a .cxport file, and the
                // server run loads that file.
                ClientSetup.SaveBinaryDocument(new ImportExportDefinition {Exporter = exporter, Importers = new List<ImportClient> {client}}, file);
            }

            try
            {
                // The key of the second tag, channel + "2;", is handed to ServerRun.ExportedText.
                // The device is stopped in finally, so it also stops when the run throws.
                text = ServerRun.ExportedText(file, dir, channel + "2;");
            }
            finally
            {
                device.Stop();
            }
            // The leading ';' makes each match start at a field boundary in the exported line.
            Assert.Contains(";" + channel + "1;-5", text);
            Assert.Contains(";" + channel + "2;12.5", text);
            Directory.Delete(dir, true);
            File.Delete(file);
        }

        [Fact]
        public void NewClientTakesTheDialogsSettingsUnderAUniqueName()
        {
            var plugin = new ModbusPlugin();
            // The loop creates two clients from the same dialog answers, so the second must get
            // the name Pump_1 because Pump is already taken. Port, IP and input type must come
            // from the dialog each time.
            AnsweringDialogs(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var client = (ModbusClient) plugin.CreateNewInstance();
                    Assert.Equal(i == 0 ? "Pump" : "Pump_1", client.Name);
                    Assert.Equal(5020, client.Port);
                    Assert.Equal("127.0.0.1", client.DeviceIp);
                    Assert.Equal(InputType.Modbus, client.Input);
                }
            }, form =>
            {
                form.Controls.Find("deviceName", true)[0].Text = "Pump";
                form.Controls.Find("ip", true)[0].Text = "127.0.0.1";
                form.Controls.Find("port", true)[0].Text = "5020";
                form.DialogResult = DialogResult.OK;
                return true;
            });
        }

        [Fact]
        public void TagsExportedToCsvImportIntoAnotherClient()
        {
            var plugin = new ModbusPlugin();
            // The third tag has the node Fan with setup 1, so the import must carry node names per
            // tag, not per client.
            var source = new ModbusClient {Name = "Pump", Tags = PumpTags().Append(Tag("Pressure", "101", "ReadHoldingRegisters", "Bit16Signed", "Fan", "1")).ToArray()};
            var target = new ModbusClient {Name = "Fan"};
            target.Info = new SetupInfo(target, "127.0.0.1", "db");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            AnsweringDialogs(() =>
            {
                // The menu items are found by their text prefix. Answer is given the same csv path
                // for both dialogs, so the file the export writes is the file the import reads.
                plugin.ContextMenu(plugin.GetClientHierachi(source)).First(item => item.Text.StartsWith("Export")).PerformClick();
                plugin.ContextMenu(plugin.GetClientHierachi(target)).First(item => item.Text.StartsWith("Import")).PerformClick();
            }, form => Answer(form, file));
            File.Delete(file);
            // OrderBy is stable, so the two Pressure tags keep the order the import gave them.
            // tags[0] is register 100 on Motor, tags[1] is register 101 on Fan, and tags[2] is
            // Speed.
            var tags = target.Tags.Cast<ModbusMeasurementTag>().OrderBy(tag => tag.GetRegName()).ToArray();
            Assert.Equal(3, tags.Length);
            Assert.Equal(new[] {"Pressure", "100", "ReadHoldingRegisters", "Bit16Signed", "Motor", "2"},
                         tags[0].Input.Identifiers.Concat(tags[0].Output.Identifiers).Select(id => id.IdValue));
            Assert.Equal("Fan", tags[1].NodeName);
            Assert.Equal("Bit32Float", tags[2].GetDataType());
            Assert.Equal(3, tags[2].SetupNo);
        }

        [Fact]
        public void NodeFilterKeepsOnlyTheCheckedTags()
        {
            var plugin = new ModbusPlugin();
            var client = new ModbusClient {Name = "Pump", Tags = PumpTags()};
            var root = plugin.GetClientHierachi(client);
            // The client's root is attached to a TreeView before its menu is used, as it would be
            // in the workbook's tree.
            new TreeView().Nodes.Add(root);
            AnsweringDialogs(() => plugin.ContextMenu(root).First(item => item.Text == "Create new NodeFilter").PerformClick(), form =>
            {
                // The second child of the dialog tree's first root is the Speed tag. Unchecking it
                // and updating related nodes leaves only Pressure checked when OK is clicked.
                var speed = (ImportNode) ((TreeView) form.Controls.Find("treeView1", true)[0]).Nodes[0].Nodes[1];
                speed.CheckState = CheckState.Unchecked;
                speed.UpdateStateOfRelatedNodes();
                Control<Button>(form, "OK").PerformClick();
                return true;
            });
            // Filter entries have the form ClientName/RegisterName, and the client's tags are cut
            // down to the checked ones. Once a filter exists, the menu offers Edit NodeFilter.
            Assert.Equal("Pump", client.FilterKey);
            Assert.Equal(new[] {"Pump/Pressure"}, client.NodeFilter);
            Assert.Equal(new[] {"Pressure"}, client.Tags.Cast<ModbusMeasurementTag>().Select(tag => tag.GetRegName()));
            Assert.Contains(plugin.ContextMenu(root), item => item.Text == "Edit NodeFilter");
        }

        [Fact]
        public void RenamedAndCopiedClientsKeepTheirFilterUnderTheirOwnName()
        {
            var plugin = new ModbusPlugin();
            var client = new ModbusClient {Name = "Pump", Port = 15671, SlaveId = 1, FilterKey = "Pump", NodeFilter = new List<string> {"Pump/Pump pressure", "Pump/Main flow"},
                                           Tags = new MeasurementTag[] {Tag("Pump pressure", "100", "ReadHoldingRegisters", "Bit16Signed", "Motor", "2"),
                                                                        Tag("Main flow", "101", "ReadHoldingRegisters", "Bit16Signed", "Motor", "3")}};
            plugin.GetClientHierachi(client);
            // Renaming rewrites the prefix of every filter entry to the new name. A new client
            // named Pump then gets an empty tree, so nothing kept under the old name carries over
            // to it.
            Assert.Equal("Main", plugin.OnClientRename(client, "Main").Text);
            Assert.Equal(new[] {"Main/Pump pressure", "Main/Main flow"}, client.NodeFilter);
            Assert.Empty(plugin.GetClientHierachi(new ModbusClient {Name = "Pump"}).Nodes);

            // Copy takes Main_1, the next free name after Main. It carries the port and slave id,
            // moves the filter to its own name, and gets its own tag objects.
            var copy = (ModbusClient) plugin.Copy(client);
            Assert.Equal("Main_1", copy.Name);
            Assert.Equal("Main_1", copy.FilterKey);
            Assert.Equal(new[] {"Main_1/Pump pressure", "Main_1/Main flow"}, copy.NodeFilter);
            Assert.Equal(15671, copy.Port);
            Assert.Equal(1, copy.SlaveId);
            Assert.NotSame(client.Tags[0].Input, copy.Tags[0].Input);
            var root = plugin.GetClientHierachi(copy);
            new TreeView().Nodes.Add(root);
            // The OK answer is registered before the click that shows the NodeFilter dialog.
            // Afterwards the copy's tags are still the registers 100 and 101.
            WhenShown<NodeFilter>(filter => filter.DialogResult = DialogResult.OK);
            plugin.ContextMenu(root).Single(m => m.Text == "Edit NodeFilter").PerformClick();
            Assert.Equal(new[] {"100", "101"}, copy.Tags.Select(tag => ((ModbusMeasurementTag) tag).GetRegNo()));

            // After Cleanup of the original client, the name Main is free again, so renaming the
            // copy to Main is accepted as given.
            plugin.Cleanup(client);
            Assert.Equal("Main", plugin.OnClientRename(copy, "Main").Text);
        }

        [Fact]
        public void CopyOfALoadedClientWhoseCvmCheckFailsGetsItsOwnName()
        {
            var plugin = new ModbusPlugin();
            // The remote host points at a port from FreePort, so the CVM check fails and
            // Initialize with false returns false. The client is still known to the plugin.
            var client = new ModbusClient {Name = "Pump", RequiredImportType = typeof(ModbusPlugin), RemoteHostName = "127.0.0.1:" + CompassServerProcess.FreePort(),
                                           FilterKey = "Pump", NodeFilter = new List<string>(), Tags = PumpTags()};
            Assert.False(plugin.Initialize(new ImportExportDefinition {Importers = new List<ImportClient> {client}}, false));
            // The backend entry made for that host is removed. Copy must still treat Pump as taken
            // and name the copy Pump_1.
            CompassBackend.Instance.CleanUp(client.RemoteHostName, null);
            Assert.Equal("Pump_1", plugin.Copy(client).Name);
        }

        [Fact]
        public void UnsignedConverterScalesOverItsRangeAndAnUnknownTypeHasNone()
        {
            var client = new ModbusClient();
            var control = new WSMBTControl();
            // A short of -1 has all sixteen bits set, so read as unsigned it is 65535. With the
            // range ends 100 and 0, the value 32768, half of 65536, scales to 50.0.
            Assert.Equal(65535.0, client.GetMyConverter("Bit16Unsigned").ConvertData(new short[] {-1}, control));
            Assert.Equal(50.0, ((IScaling) client.GetMyConverter("Bit16Unsigned")).ScalingData(32768, 100, 0));
            // "Int16" is not one of the converter's type names, so no converter is returned.
            Assert.Null(client.GetMyConverter("Int16"));
        }

        [Fact]
        public void DeviceThatGoesAwayGivesDisconnectedThenConnectedAndItsNewValue()
        {
            var device = new Device();
            device.HoldingRegisters[100] = -5;
            device.Start(0);
            var tag = Tag("Pressure", "100", "ReadHoldingRegisters", "Bit16Signed", "Motor", "2");
            // A deadband of 3 sets how far a new reading must move before the plugin passes it on;
            // the final comment in the test traces this against the values read.
            tag.DeadBand = 3;
            var client = new ModbusClient
                {
                    Name = "Pump", DeviceIp = "127.0.0.1", Port = device.Port, SlaveId = 1, UpdateRate = 1,
                    AlarmNode = "Alarm", Input = InputType.Modbus, Tags = new MeasurementTag[] {tag}
                };
            var plugin = new ModbusPlugin();
            var states = new List<ConnectionState>();
            var values = new List<double>();
            // Both events arrive on other threads, so each list is locked in its handler and in
            // every WaitFor check.
            plugin.ConnectionChanged += (server, alarmnode, state) => { lock (states) states.Add(state); };
            plugin.DataChangedCallback += data => { lock (values) values.AddRange(data.Select(item => item.Value)); };
            plugin.OnLoad();
            // Initialize with true starts polling the device, and the first connect gives the
            // first state.
            Assert.True(plugin.Initialize(new ImportExportDefinition {Importers = new List<ImportClient> {client}}, true));
            try
            {
                WaitFor(() => { lock (states) return states.Count == 1; });
                device.Stop();
                // Stopping the device must produce a Disconnected state while the plugin keeps
                // polling.
                WaitFor(() => { lock (states) return states.Contains(ConnectionState.Disconnected); });
                device.HoldingRegisters[100] = 1;
                // The device restarts on client.Port, so the address the client polls stays valid
                // and a second Connected follows, three states in all.
                device.Start(client.Port);
                WaitFor(() => { lock (states) return states.Count == 3; });
                Assert.Equal(new[] {ConnectionState.Connected, ConnectionState.Disconnected, ConnectionState.Connected}, states.ToArray());
                // 1 is 6 away from the -5 last sent, though within the deadband of the 0 that the lost link read.
                WaitFor(() => { lock (values) return values.Contains(1); });
            }
            finally
            {
                // The plugin is stopped before the device, and both are stopped even if a wait
                // fails.
                plugin.Stop();
                device.Stop();
            }
        }

        [Fact]
        public void ValidationReportsBadRegisterUnknownDataTypeAndRepeatedName()
        {
            // Tag 2 has a non-numeric start register and an unknown data type. Tags 1 and 3 are
            // well formed but share the name Pressure.
            var client = new ModbusClient {Name = "Pump", DeviceIp = "127.0.0.1", Tags = new MeasurementTag[]
                {
                    Tag("Pressure", "100", "ReadHoldingRegisters", "Bit16Signed", "Motor", "2"),
                    Tag("Speed", "x", "ReadInputRegisters", "Int16", "Motor", "3"),
                    Tag("Pressure", "101", "ReadHoldingRegisters", "Bit16Signed", "Motor", "4")
                }};
            var errors = new ModbusPlugin().Validate(new List<ImportClient> {client});
            Assert.Contains("Modbus: Error(s) in Tag (Pump) line 2 !", errors);
            Assert.Contains(" -- Tag Speed: Illegal start register x!", errors);
            Assert.Contains(" -- Tag Speed: Unknown data type Int16!", errors);
            Assert.Contains("Modbus register name Pressure is not unique!", errors);
            Assert.DoesNotContain(errors, error => error.Contains("line 1") || error.Contains("line 3"));
        }
    }
}
