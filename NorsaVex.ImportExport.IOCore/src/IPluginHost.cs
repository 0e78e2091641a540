using log4net;

namespace NorsaVex.ImportExport.IOCore
{
    /// <summary>
    /// Lets a plugin look up services offered by other plugins by full name; check HasPluginService
    /// before calling GetPluginService.
    /// </summary>
    public interface IPluginHost
    {
        /// <summary>
        /// returns true if the requested service is available
        /// </summary>
        /// <param name="fullName"></param>
        bool HasPluginService(string fullName);

        /// <summary>
        /// returns a reference
        /// </summary>
        /// <param name="fullName"></param>
        IPluginService GetPluginService(string fullName);
    }
}
