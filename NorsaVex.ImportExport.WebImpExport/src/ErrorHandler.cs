/*
 * Logs messages through a log4net logger at error, warning or info level. The overloads that take
 * a key and an alarm code also queue an alarm object into a SendBuffer, keyed by the current UTC
 * time. The buffer is optional and is supplied after construction through the write-only
 * SendBufferAlarms property. Until it is set, the alarm overloads only log. Logging and alarm
 * queuing are both virtual, so a subclass can redirect either step.
 */
using System;
using System.Diagnostics;
using System.Xml;
using log4net;
using NorsaVex.ImportExport.WebImpExport.Webimp;
namespace NorsaVex.ImportExport.WebImpExport
{
    public class ErrorHandler
    {
     
        /// <summary>
        /// Set only by the constructor; every Report overload ends in LogError, which uses it.
        /// </summary>
        private ILog log;
        /// <summary>
        /// Stays null until SendBufferAlarms is assigned; SendToCompass checks it before building
        /// an alarm.
        /// </summary>
        private SendBuffer sendBufferAlarms;

        public ErrorHandler(ILog logger)
       {
           log = logger;
       }
        /// <summary>
        /// May be assigned or replaced at any time; assigning null turns alarm queuing off again.
        /// </summary>
        public SendBuffer SendBufferAlarms
        {
            set { sendBufferAlarms = value; }
        }

       /// <summary>
       /// The three overloads taking only a message and exception only log; no alarm is queued even
       /// when a buffer is set.
       /// </summary>
       public void ReportError(string message, Exception ex = null)
       {
           LogError(message, ex, EventLogEntryType.Error);
       }

       public void ReportWarning(string message, Exception ex = null)
       {
           LogError(message, ex, EventLogEntryType.Warning);
       }

        public void ReportInformation(string message, Exception ex = null)
        {
            LogError(message, ex, EventLogEntryType.Information);
        }

       /// <summary>
       /// Logs first and then queues the alarm; unlike the warning and information overloads, the
       /// exception and flag must be given here.
       /// </summary>
       public void ReportError(string message, Exception ex, string key, alarmenum alarmCode, alarmsetenum alarmFlag)
       {
           LogError(message, ex, EventLogEntryType.Error);
           SendToCompass(key, alarmCode, alarmFlag, message);
       }

       /// <summary>
       /// When omitted, alarmFlag defaults to ALASPIKE, as in the information overload below.
       /// </summary>
       public void ReportWarning(string message, string eventNodeKey, alarmenum AlarmCode, Exception ex = null, alarmsetenum alarmFlag = alarmsetenum.ALASPIKE)
       {
           LogError(message, ex, EventLogEntryType.Warning);
           SendToCompass(eventNodeKey, AlarmCode, alarmFlag, message);
       }

       public void ReportInformation(string message, Exception ex, string eventNodeKey, alarmenum AlarmCode, alarmsetenum alarmFlag = alarmsetenum.ALASPIKE)
       {
           LogError(message, ex, EventLogEntryType.Information);
           SendToCompass(eventNodeKey, AlarmCode, alarmFlag, message);
       }
       
       /// <summary>
       /// With an exception the text becomes "message: ex.Message: ex.StackTrace", e.g. "Send
       /// failed: Timeout: at ...". Entry types other than Error, Warning and Information match no
       /// case and write nothing.
       /// </summary>
       protected virtual void LogError(string message, Exception ex, EventLogEntryType type)
        {
            if (ex != null)
                message += ": " + ex.Message + ": " + ex.StackTrace;
            
            switch (type)
            {
                case EventLogEntryType.Error:
                    log.Error(message);
                    break;
                case EventLogEntryType.Warning:
                    log.Warn(message);
                    break;
                case EventLogEntryType.Information:
                    log.Info(message);
                    break;
               
            }
        }

        protected virtual void SendToCompass(string key, alarmenum alarmCode, 
                                             alarmsetenum alarmFlag, string message)
       {
           // Any exception raised while building the alarm or adding it to the buffer is caught
           // and dropped, so this step never throws to the Report caller.
           try
           {
               if (sendBufferAlarms != null)
               {
                   // One captured instant serves as both the alarm's stamp text and the buffer
                   // key, so the queued entry sorts by the time it was raised; the stamp is
                   // formatted with WebImpExporter.CompassDateTimeFormat.
                   DateTime theTime = DateTime.UtcNow;
                   
                   alarm alm = new alarm
                                   {
                                       key = key,
                                       stamp = XmlConvert.ToString(theTime, WebImpExporter.CompassDateTimeFormat),
                                       alcode = alarmCode,
                                       message = message,
                                       flag = alarmFlag
                                   };

                   // Alarms raised in the same DateTime tick share one key and are appended to
                   // that key's list.
                   sendBufferAlarms.Add(theTime, alm);
                   

               }

           }
           catch (Exception)
           {
               //might be failure of sendBuffer not ready
           }
        }
 
    }
}
