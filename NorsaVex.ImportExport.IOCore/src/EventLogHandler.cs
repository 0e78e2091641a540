/*
 * Forwards a message and an exception at five severities to a log4net logger named after this
 * class. That logger is static and shared by every instance.
 */
using System;

using log4net;

namespace NorsaVex.ImportExport.IOCore
{
    public class EventLogHandler
    {
        #region Static Fields

        /// <summary>
        /// Created once for the type and used by all instances, whatever name each was constructed
        /// with.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(typeof(EventLogHandler));

        #endregion

        #region Fields

        private string serviceName;

        #endregion

        #region Constructors and Destructors

        public EventLogHandler(string serviceName)
        {
            this.serviceName = serviceName;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each Report method maps one-to-one onto the log4net level of the same meaning.
        /// </summary>
        public void ReportFatal(string message, Exception ex)
        {
            Log.Fatal(message, ex);
        }

        public void ReportError(string message, Exception ex)
        {
            Log.Error(message, ex);
        }

        public void ReportWarning(string message, Exception ex)
        {
            Log.Warn(message, ex);
        }

        public void ReportInformation(string message, Exception ex)
        {
            Log.Info(message, ex);
        }

        public void ReportDebug(string message, Exception ex)
        {
            Log.Debug(message, ex);
        }

        #endregion
    }
}
