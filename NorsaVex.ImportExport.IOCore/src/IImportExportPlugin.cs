/*
 * Contract for a plugin that PluginHandler finds and instantiates; it exposes a name, a type and a
 * host, plus load and unload hooks.
 */
using System.Windows.Forms;

namespace NorsaVex.ImportExport.IOCore
{
    public interface IImportExportPlugin
    {
        #region Properties
        string PluginName { get;}
        void OnLoad();
        void OnUnLoad();
        string PluginType { get;}
        IPluginHost PluginHost { get; set; }        
        #endregion
    }       
}
