using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NorsaVex.ImportExport.FileExport;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.Server;
using Xunit;

namespace NorsaVex.ImportExport.Tests
{
    public class ServerTests
    {
        [Fact]
        public void ServerRunsTheImportersOfAConfigurationIntoTheExportFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var exporter = (FileExportClient)new FileExporter().CreateNewInstance();
            exporter.SavePath = dir;
            var def = new ImportExportDefinition
            {
                Exporter = exporter,
                Importers = new List<ImportClient> { new SampleImportClient { Name = "pump", RequiredImportType = typeof(TestImportPlugin) } }
            };
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cxport");
            ClientSetup.SaveBinaryDocument(def, file);

            string text = ServerRun.ExportedText(file, dir, "pump.3");

            Assert.Contains(";pump.1;1.5", text);
            Assert.Contains(";pump.2;2", text);
            Assert.Contains(";pump.3;3", text);
            Directory.Delete(dir, true);
            File.Delete(file);

            var missing = new CompassExportServer(file);
            Assert.Throws<System.InvalidOperationException>(() => missing.Start());
            missing.Stop();
        }

        [Fact]
        public void InsertModulesWithOpcAndVdauWritesODatabaseOnce()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<configuration />");
            var context = new InstallContext();
            context.Parameters["opc"] = "1";
            context.Parameters["vdau"] = "1";
            ManageConf.InsertModules(context, file);
            var keys = XDocument.Load(file).Descendants("add").Select(a => (string)a.Attribute("key")).ToList();
            File.Delete(file);
            Assert.Equal(new[] { "I-OPC", "O-Database", "I-VDAU" }, keys);
        }
    }
}
