using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NorsaVex.CompassServer;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.CompassDb.Data;
using NorsaVex.ImportExport.FileExport;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.Server;
using NorsaVex.ImportExport.WebImpExport;
using NorsaVex.ImportExport.WebImpExport.Webimp;
using Xunit;

namespace NorsaVex.ImportExport.Tests
{
    /// <summary>
    /// The Compass server stand-in run in this process, so a test sees the alarms it stores.
    /// </summary>
    public sealed class CompassStandIn : IDisposable
    {
        readonly NorsaVex.CompassServer.Server server;
        public readonly Plant Plant;
        public readonly int Port;
        public string Cvm { get { return "127.0.0.1:" + Port; } }

        /// <summary>
        /// A port of 0 or less picks a free port. Passing an earlier port brings a server back at
        /// the same address, with its plant freshly loaded from the file.
        /// </summary>
        public CompassStandIn(int port = 0, string plantFile = null)
        {
            Plant = Plant.Load(plantFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompassPlant.xml"));
            Port = port > 0 ? port : CompassServerProcess.FreePort();
            server = new NorsaVex.CompassServer.Server(Plant, Port);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Test classes in the same xUnit collection do not run in parallel with one another.
    /// </summary>
    [Collection("CompassBackend")]
    public class WebImpExportTests
    {
        [Fact]
        public void ServerAndDatabaseLookTheBackendUpAndValidateChecksTheSetup()
        {
            string plant = CompassServerProcess.PlantFile("3.6.0");
            using (var compass = new CompassStandIn(0, plant))
            {
                var client = Configure(compass);

                // With this plant, the expected URL carries a 3.6 segment.
                Assert.Equal("http://" + compass.Cvm + "/cgi-bin/compass_ie/3.6/impServer", client.ServiceUrl);
                Assert.Contains(client.Nodes, node => node.nodeName == "Pump 1");
                Assert.Empty(client.Validate());

                // Each of the three bad values adds one message, in this order: an alarm node
                // missing from the plant, a KeepAliveInterval of 5 outside 10 to 120, and a
                // MaxSendSize of 50 outside 100 to 10000.
                client.PlantAlarmNode = "Pump 9";
                client.KeepAliveInterval = 5;
                client.MaxSendSize = 50;
                Assert.Equal(new List<string> { "AlarmNode is invalid, please check if spelling is Correct !", "   KeepAliveInterval: 10 - 120 sec.", "   MaxSendSize: 100 - 10000 " }, client.Validate());
            }
            File.Delete(plant);
        }

        [Fact]
        public void ServerSendsTheOpcValuesToTheCompassServerAndTheCompassDbImporterReadsThemBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The same definition file is written twice: first for the OPC run, then for the
            // CompassDb read-back.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cxport");
            using (var compass = new CompassStandIn())
            {
                var opc = OpcTests.Client("opc", OpcTests.ProgId, OpcClientModule.InputType.OPCCallbackRequest, "Plant.Line1.Speed");
                // The OPC value is routed to node Demo/11/3; the wait loop below watches its point
                // Demo/11/3/1.
                opc.Tags[0].Output.Identifiers[0].IdValue = compass.Cvm + "/Demo/11/3";
                ClientSetup.SaveBinaryDocument(new ImportExportDefinition { Exporter = Configure(compass), Importers = new List<ImportClient> { opc } }, file);
                DBTreeNode root;
                var compassDb = CompassDbTests.ClientWithAllTags(new CompassDBMain(), compass.Cvm, out root);
                compassDb.UpdateRate = 1;
                var server = new CompassExportServer(file);
                server.Start();
                // Waits at most 150 × 100 ms = 15 s for the point to hold two values, then stops
                // the server either way.
                for (int i = 0; i < 150 && compass.Plant.Values(compass.Cvm + "/Demo/11/3/1").Count < 2; i++) Thread.Sleep(100);
                server.Stop();

                var exporter = (FileExportClient)new FileExporter().CreateNewInstance();
                exporter.SavePath = dir;
                // The second definition reads the stored values back with the CompassDb importer
                // and writes them through a file exporter into dir.
                ClientSetup.SaveBinaryDocument(new ImportExportDefinition { VersionId = "1", Exporter = exporter, Importers = new List<ImportClient> { compassDb } }, file);
                CompassBackend.Instance.CleanUp(compassDb.CVM, compassDb.Database);
                string text = ServerRun.ExportedText(file, dir, "/Demo/21/3/1;");
                // The pattern needs ";<cvm>/Demo/11/3/1;" followed by a four-digit number
                // beginning with 14 or 15, that is 1400 to 1599.
                Assert.Matches(";" + compass.Cvm + "/Demo/11/3/1;1[45]\\d\\d", text);
            }
            Directory.Delete(dir, true);
            File.Delete(file);
        }

        [Fact]
        public void RefusedScalarsAreAnsweredWithTheirErrorAndDropped()
        {
            using (var compass = new CompassStandIn())
            {
                var exporter = Started(compass);
                // Demo/11/3/9 is not a point of the plant, so the reply carries EKEYPROBLEM
                // together with the refused key.
                exporter.HandleScalar(new[] { new ScalarDataItem { ClientHandle = compass.Cvm + "/Demo/11/3/9", Value = 1, Timestamp = DateTime.Now } });
                errreturn[] reply = exporter.HandleScalars();
                Assert.Equal(errenum.EKEYPROBLEM, reply[0].err);
                Assert.Equal(compass.Cvm + "/Demo/11/3/9", reply[0].key);
                // A second call returns null, which shows the refused item was dropped rather than
                // queued again.
                Assert.Null(exporter.HandleScalars());

                // A timestamp one hour ahead is refused with EFUTURETSTAMP and likewise dropped.
                exporter.HandleScalar(new[] { new ScalarDataItem { ClientHandle = compass.Cvm + "/Demo/11/3/1", Value = 7, Timestamp = DateTime.Now.AddHours(1) } });
                Assert.Equal(errenum.EFUTURETSTAMP, exporter.HandleScalars()[0].err);
                Assert.Null(exporter.HandleScalars());
                // The point still holds just its one value, 2.5, so neither refused value was
                // stored.
                Assert.Equal(2.5f, compass.Plant.Values(compass.Cvm + "/Demo/11/3/1")[0].pVal);
                Assert.Single(compass.Plant.Values(compass.Cvm + "/Demo/11/3/1"));
            }
        }

        [Fact]
        public void AlarmsArriveWithTheirCodeAndFlagAndARepeatedClearIsSuppressed()
        {
            using (var compass = new CompassStandIn())
            {
                var exporter = Started(compass);
                string pump = compass.Cvm + "/Demo/10";
                string bearing = compass.Cvm + "/Demo/21";
                // An object with an empty ClientHandle; its AWIBAD ALASET is expected among the
                // alarms of Demo/10 below.
                exporter.HandleObject(new[] { new DataObjectItem { ClientHandle = "", Timestamp = DateTime.Now, Value = new GenericAlarmItem { AlarmEnum = CompassDb.Wimp.alarmenum.AWIBAD, AlrmSetEnum = AlarmSetEnum.ALASET } } });
                // False, true, true: the first value sets AWIBADSENSORFAILURE, the first true
                // clears it, and the repeated true adds nothing. That leaves two alarms on the
                // bearing.
                foreach (bool ok in new[] { false, true, true })
                    exporter.HandleObject(new[] { new DataObjectItem { ClientHandle = bearing + "/3/1", Timestamp = DateTime.Now, Value = new CompassBackend.OkValueItem { Ok = ok } } });
                exporter.HandleConnectionState("opc", "", ConnectionState.Disconnected);
                exporter.HandleAlarm(new[] { new AlarmStateItem { ClientHandle = pump, Timestamp = DateTime.Now } });

                Assert.Equal(errenum.EALLOK, exporter.HandleAlarms()[0].err);
                List<string> pumpAlarms = Codes(compass.Plant.Alarms(pump));
                // Sorting makes the comparison independent of the order in which the pump's three
                // alarms arrived.
                pumpAlarms.Sort();
                Assert.Equal(new[] { "AWIAESERVERSHUTDOWN ALASPIKE", "AWIBAD ALASET", "AWIDASERVERUNAVAILABLE ALASET" }, pumpAlarms);
                Assert.Equal(new[] { "AWIBADSENSORFAILURE ALASET", "AWIBADSENSORFAILURE ALACLEAR" }, Codes(compass.Plant.Alarms(bearing)));
            }
        }

        [Fact]
        public void AServerThatGoesAwayAndComesBackGetsTheBufferedValuesAndTheOverrunAlarm()
        {
            var compass = new CompassStandIn();
            var exporter = Configure(compass);
            // Both set to one second, so the 2.5 s sleep below spans more than one interval.
            exporter.KeepAliveInterval = 1;
            exporter.DataBufferRetentionTime = 1;
            var plugin = new WebImpExporter();
            plugin.Initialize(new ImportExportDefinition { Exporter = exporter });
            // Stopping and starting twice checks that the plugin restarts cleanly more than once.
            plugin.Stop();
            plugin.Start();
            plugin.Stop();
            plugin.Start();
            compass.Dispose();

            // The value is handed over while no server is listening, so it has to wait in the
            // buffer.
            plugin.HandleScalar(new[] { new ScalarDataItem { ClientHandle = compass.Cvm + "/Demo/12/3/1", Value = 4, Timestamp = DateTime.Now } });
            Thread.Sleep(2500);
            // Same port, hence the same Cvm. The plant is reloaded from its file, so any alarm or
            // value found here arrived after the restart.
            using (var back = new CompassStandIn(compass.Port))
            {
                var alarms = new List<string>();
                // Polls the pump's alarms every 100 ms, for at most about 10 s, until the overrun
                // spike appears.
                for (int i = 0; i < 100 && !alarms.Contains("AWIDATABUFFEROVERRUN ALASPIKE"); i++, Thread.Sleep(100))
                    alarms = Codes(back.Plant.Alarms(back.Cvm + "/Demo/10"));
                plugin.Stop();

                Assert.Contains("AWIDATABUFFEROVERRUN ALASPIKE", alarms);
                List<Point> values = back.Plant.Values(back.Cvm + "/Demo/12/3/1");
                // The buffered value 4 is the last value stored at the point.
                Assert.Equal(4f, values[values.Count - 1].pVal);
            }
        }

        [Fact]
        public void StateMachineReportsAFailureOnceAndSendsTheAlarmWhenTheNextCallSucceeds()
        {
            var machine = new StateMachine();
            // Nothing to send in the OK state needs no action. The first communication failure is
            // reported as an error, and the next success reports information and sends the alarm.
            Assert.Equal(ActionType.DoNothing, machine.Next(CommError.NothingToSend));
            Assert.Equal(ActionType.ReportError, machine.Next(CommError.CommunicationException));
            Assert.Equal(ActionType.ReportInformationSendAlarm, machine.Next(CommError.NoError));
            // A partial acceptance is warned about once; an identical result right after it does
            // nothing.
            Assert.Equal(ActionType.ReportWarning, machine.Next(CommError.RequstPartiallyOrNotAccepted));
            Assert.Equal(ActionType.DoNothing, machine.Next(CommError.RequstPartiallyOrNotAccepted));
            // A fatal error is reported once, and any failure after it is silent while the state
            // stays FatalErrorAllreadyReported.
            Assert.Equal(ActionType.ReportError, machine.Next(CommError.UnableToOpenDB));
            Assert.Equal(ActionType.DoNothing, machine.Next(CommError.IllegalHeader));
            Assert.Equal(TransmitStatus.FatalErrorAllreadyReported, machine.CurrentState.State);
            // Leaving the fatal state reports information but sends no alarm, unlike recovering
            // from the communication failure above.
            Assert.Equal(ActionType.ReportInformation, machine.Next(CommError.NoError));
            Assert.Equal(TransmitStatus.OkState, machine.CurrentState.State);
        }

        static WebImpExportClient Configure(CompassStandIn compass)
        {
            var client = (WebImpExportClient)new WebImpExporter().CreateNewInstance();
            client.Server = compass.Cvm;
            client.Database = "Demo";
            // "Pump 1" is a node of the plant, so Validate passes; "Pump 9" is not.
            client.PlantAlarmNode = "Pump 1";
            return client;
        }

        /// <summary>
        /// An exporter whose transmit loops have stopped, so a test drives HandleScalars and
        /// HandleAlarms itself.
        /// </summary>
        static WebImpExporter Started(CompassStandIn compass)
        {
            var exporter = new WebImpExporter();
            exporter.Initialize(new ImportExportDefinition { Exporter = Configure(compass) });
            exporter.Start();
            exporter.Stop();
            return exporter;
        }

        static List<string> Codes(List<alarm> alarms)
        {
            // Joins code and flag with a space, for example "AWIBAD ALASET", and keeps the plant's
            // order.
            return alarms.ConvertAll(a => a.alcode + " " + a.flag);
        }
    }
}
