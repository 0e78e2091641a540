using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport.Tests
{
    public class TestImportPlugin : IImportExportPlugin
    {
        public string PluginName { get { return "Test import"; } }
        public void OnLoad() { }
        public void OnUnLoad() { }
        public string PluginType { get { return "Import"; } }
        public IPluginHost PluginHost { get; set; }
    }
}
