using System.Collections.Generic;
using System.IO;
using System.Threading;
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

            var server = new CompassExportServer(file);
            server.Start();
            string text = "";
            for (int i = 0; i < 100 && !text.Contains("pump.3"); i++, Thread.Sleep(100))
                if (Directory.Exists(dir))
                    foreach (string f in Directory.GetFiles(dir))
                        text = File.ReadAllText(f);
            server.Stop();

            Assert.Contains(";pump.1;1.5", text);
            Assert.Contains(";pump.2;2", text);
            Assert.Contains(";pump.3;3", text);
            Directory.Delete(dir, true);
            File.Delete(file);

            Assert.Throws<System.InvalidOperationException>(() => new CompassExportServer(file).Start());
        }
    }
}
