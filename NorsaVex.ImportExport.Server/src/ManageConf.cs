using System.Linq;
using System.Xml.Linq;
using System.Configuration.Install;

namespace NorsaVex.ImportExport.Server
{
    public class ManageConf
    {
        /// <summary>
        /// Inserting new values into any CompassExport.exe.config or CompassExport.dll.config to load one or more C# class DLLs at Windows Service, Console or IIS loading.
        /// Values are appended to the end of the list of "IMEXModules" key:value pairs.
        /// Service names, verbose or log mode are not changed.
        /// </summary>
        public static void InsertModules(InstallContext context, string filename)
        {
            //create the configuration to be inserted
            XElement PluginLoader = new XElement("PluginLoader");
            XElement IMEXModules = new XElement("IMEXModules");

            //Define the plugin entries
            XElement opcclient = new XElement("add",
                                   new XAttribute("key", "I-OPC"),
                                   new XAttribute("value", "OpcClientModule.dll"));
            XElement PDauImport = new XElement("add",
                                   new XAttribute("key", "I-VDAU"),
                                   new XAttribute("value", "PdauImportModule.dll"));
            XElement CompassDb = new XElement("add",
                                   new XAttribute("key", "I-Database"),
                                   new XAttribute("value", "CompassDb.dll"));
            XElement WebImpExport = new XElement("add",
                                   new XAttribute("key", "O-Database"),
                                   new XAttribute("value", "WebImpExportModule.dll"));
            XElement XMLExport = new XElement("add",
                                   new XAttribute("key", "O-File"),
                                   new XAttribute("value", "TestExportPlugin.dll"));
            XElement Webservice = new XElement("add",
                                   new XAttribute("key", "O-Webservice"),
                                   new XAttribute("value", "WSExport.dll"));

            // The file is loaded before any parameter is read, so a missing or unreadable config
            // throws even when no module is selected.
            XDocument doc = XDocument.Load(filename);

            //Look for installation parameters
            bool isOpc = (context.Parameters["opc"] == null) ? false : (context.Parameters["opc"] == "1") ? true : false;
            bool isVdau = (context.Parameters["vdau"] == null) ? false : (context.Parameters["vdau"] == "1") ? true : false;
            bool isWeb = (context.Parameters["web"] == null) ? false : (context.Parameters["web"] == "1") ? true : false;

            if (isOpc)
            {
                IMEXModules.Add(opcclient);
                // The O-Database output goes in once for OPC or VDAU; with both selected the VDAU
                // branch skips it, so the same XElement is never added twice.
                IMEXModules.Add(WebImpExport);
            }

            if (isVdau)
            {
                IMEXModules.Add(PDauImport);
                if (!isOpc) IMEXModules.Add(WebImpExport);
            }

            // Web adds three entries in the order I-Database, O-Webservice, O-File, after any OPC
            // or VDAU entries.
            if (isWeb)
            {
                IMEXModules.Add(CompassDb);
                IMEXModules.Add(Webservice);
                IMEXModules.Add(XMLExport);
            }

            //Insert the changes
            PluginLoader.Add(IMEXModules);
            var elem = doc.Element("configuration");
            // Without a configuration root element nothing is inserted, but the file is still
            // saved.
            XElement existing = elem != null ? elem.Elements("PluginLoader").Elements("IMEXModules").FirstOrDefault() : null;
            if (existing != null)
            {
                // A later run (a second install, an upgrade) appends to the one existing list; an
                // entry of the same key is replaced, so each module is loaded once.
                var keys = IMEXModules.Elements().Select(e => (string)e.Attribute("key")).ToList();
                existing.Elements("add").Where(e => keys.Contains((string)e.Attribute("key"))).Remove();
                existing.Add(IMEXModules.Elements());
            }
            else if(elem != null)
                elem.Add(PluginLoader);

            doc.Save(filename);
        }


    }
}
