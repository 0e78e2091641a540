/*
 * Runs the export server end to end and checks which plugins the server loads. The first test
 * saves a definition with a file exporter and one TestImportPlugin client to a temporary .cxport
 * file. It runs that file through ServerRun.ExportedText and checks the exported lines. It then
 * checks that Start throws once the file is gone. The second test inserts the OPC and VDAU modules
 * twice into a copy of the shipped config and checks the module keys. ServerPlugins then loads
 * plugins in a separate AppDomain that uses the copy as its configuration file, so the plugin
 * handler sees only what that file lists.
 */
using System;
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
            // The export folder gets a random name and is not created here, so ExportedText polls
            // until the exporter has created it.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var exporter = (FileExportClient)new FileExporter().CreateNewInstance();
            exporter.SavePath = dir;
            // RequiredImportType binds the client to TestImportPlugin, whose Start skips clients
            // of other types; the name "pump" becomes the prefix of the handles pump.1, pump.2 and
            // pump.3.
            var def = new ImportExportDefinition
            {
                Exporter = exporter,
                Importers = new List<ImportClient> { new SampleImportClient { Name = "pump", RequiredImportType = typeof(TestImportPlugin) } }
            };
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cxport");
            ClientSetup.SaveBinaryDocument(def, file);

            // TestImportPlugin.Start raises pump.3 after pump.1 and pump.2, so the run waits for
            // that handle.
            string text = ServerRun.ExportedText(file, dir, "pump.3");

            // Each check is a semicolon, the handle and the value that TestImportPlugin.Start
            // raised; nothing else of the line layout is checked.
            Assert.Contains(";pump.1;1.5", text);
            Assert.Contains(";pump.2;2", text);
            Assert.Contains(";pump.3;3", text);
            Directory.Delete(dir, true);
            File.Delete(file);

            // The configuration file was deleted above, so Start must throw
            // InvalidOperationException, and Stop is still called on the server that never
            // started.
            var missing = new CompassExportServer(file);
            Assert.Throws<System.InvalidOperationException>(() => missing.Start());
            missing.Stop();
        }

        [Fact]
        public void InsertModulesWithOpcAndVdauWritesODatabaseOnceAndASecondRunLeavesAConfigTheServerLoads()
        {
            string file = Path.GetTempFileName();
            // Overwrite is needed because GetTempFileName has already created an empty file under
            // that name.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompassExport.exe.config"), file, true);
            var context = new InstallContext();
            context.Parameters["opc"] = "1";
            context.Parameters["vdau"] = "1";
            ManageConf.InsertModules(context, file);
            // The second call with the same parameters must not add the modules again; the check
            // below expects each key exactly once.
            ManageConf.InsertModules(context, file);
            var keys = XDocument.Load(file).Descendants("IMEXModules").Elements().Select(a => (string)a.Attribute("key")).ToList();

            Assert.Equal(new[] { "I-OPC", "O-Database", "I-VDAU" }, keys);
            // ServerPlugins sorts the type names, so this order is alphabetical, not the order of
            // the config.
            Assert.Equal("OpcdaPlugin,PdauPlugin,WebImpExporter", ServerPlugins(file));

            // A config that lists one module loads that module alone.
            XDocument doc = XDocument.Load(file);
            // Skip(1) removes every module but the first, I-OPC.
            doc.Descendants("IMEXModules").Elements().Skip(1).Remove();
            doc.Save(file);
            Assert.Equal("OpcdaPlugin", ServerPlugins(file));
            File.Delete(file);
        }

        /// <summary>
        /// The server's plugin loader reads the config in a domain of its own, as CompassExport.exe does.
        /// </summary>
        private static string ServerPlugins(string file)
        {
            // ApplicationBase points at the test output folder so plugin assemblies resolve there,
            // and ConfigurationFile makes the new domain read the edited copy as its app config.
            var server = AppDomain.CreateDomain("server", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
            // DoCallBack runs the static LoadServerPlugins inside the new domain; the result comes
            // back as a string through SetData and GetData.
            server.DoCallBack(LoadServerPlugins);
            string plugins = (string)server.GetData("plugins");
            // Unloading the domain releases the plugin assemblies it loaded before the next call
            // creates another one.
            AppDomain.Unload(server);
            return plugins;
        }

        private static void LoadServerPlugins()
        {
            var plugins = new PluginHandler().LoadPlugins(AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData("plugins", string.Join(",", plugins.Select(p => p.GetType().Name).OrderBy(n => n)));
        }
    }
}
