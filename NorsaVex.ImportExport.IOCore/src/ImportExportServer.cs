/*
 * Abstract base for a server side of import and export that derived classes start and stop.
 */
using log4net;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using log4net.Config;

namespace NorsaVex.ImportExport.IOCore
{
    public abstract class ImportExportServer
    {
        #region abstract methods
        public abstract void Start();
        public abstract void Stop();
        #endregion
    }
}
